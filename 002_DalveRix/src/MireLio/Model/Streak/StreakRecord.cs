namespace MireLio.Model.Streak
{
    /// <summary>
    /// One streaks row: a user's activity of one StreakType on one day.
    /// </summary>
    public class StreakRecord
    {
        public int id { get; set; }
        public string local_user_id { get; set; }
        public string streak_type { get; set; }
        public string activity_date { get; set; }
        public string created_at { get; set; }
    }
}
