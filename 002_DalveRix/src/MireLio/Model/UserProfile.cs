/*
 * Creates and describes local learner profiles. createNew gives each profile a fresh usr_-prefixed
 * id, a random colour from a fixed six-entry palette and identical created, updated and
 * last-active timestamps. createAnonymousBase builds the first base profile on top of createNew
 * and fills in placeholder contact details, including a random email from generatePartnerEmail.
 * The constant arrays list the type and gender values in declaration order.
 */
using MireLio.Util;
using System;
using System.Security.Cryptography;

namespace MireLio.Model {
    // Local learner profile, keyed by localUserId.
    public class UserProfile {
        public const string TYPE_STUDENT = "Student";
        public const string TYPE_TEACHER = "Teacher";
        public const string TYPE_PARENT = "Parent";

        public static readonly string[] TYPES = { TYPE_STUDENT, TYPE_TEACHER, TYPE_PARENT };

        public const string GENDER_MALE = "Male";
        public const string GENDER_FEMALE = "Female";

        public static readonly string[] GENDERS = { GENDER_MALE, GENDER_FEMALE };

        public string localUserId { get; set; }
        public string name { get; set; }
        public string username { get; set; }
        public string phone { get; set; }
        public string email { get; set; }
        public string country { get; set; }
        public string gender { get; set; }
        public string type { get; set; }
        public string referrer { get; set; }
        public string regNo { get; set; }
        public bool isBaseUser { get; set; }

        // Server/session metadata.
        public int? serverId { get; set; }
        public string registeredKey { get; set; }

        public string guidedUserId { get; set; }
        public string profileColor { get; set; }

        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public DateTime lastActiveAt { get; set; }

        private static readonly string[] PROFILE_COLORS = { "#3E4093", "#009B59", "#2097F3", "#DB6538", "#8E44AD", "#E67E22" };
        private static readonly Random random = new Random();

        public static UserProfile createNew(string name, bool isBaseUser = false) {
            // A single local DateTime.Now reading is shared by all three timestamps. The id is
            // "usr_" followed by the GUID's 32 hex digits without hyphens.
            var now = DateTime.Now;
            return new UserProfile {
                localUserId = "usr_" + Guid.NewGuid().ToString("N"),
                name = name,
                isBaseUser = isBaseUser,
                profileColor = PROFILE_COLORS[random.Next(PROFILE_COLORS.Length)],
                createdAt = now,
                updatedAt = now,
                lastActiveAt = now,
            };
        }

        // The base user created on first app use.
        public static UserProfile createAnonymousBase() {
            // Builds on createNew, so the base profile also gets a fresh id, colour and timestamps
            // before the placeholders overwrite its contact fields.
            var profile = createNew("Annonymous User", isBaseUser: true);
            profile.username = "user";
            profile.phone = "09000000000";
            profile.email = generatePartnerEmail();
            profile.country = "Nigeria";
            profile.gender = null;
            profile.type = "student";
            profile.regNo = "";
            profile.referrer = null;
            return profile;
        }

        // Randomly generated address on the website's host, with a fixed
        // fallback host if the website URI can't be parsed.
        private static string generatePartnerEmail() {
            string host;
            // Any failure while parsing the website constant, including a null or relative value,
            // falls back to the fixed host.
            try {
                host = new Uri(KStrings.WEBSITE).Host;
                if (host.StartsWith("www.", StringComparison.OrdinalIgnoreCase)) {
                    host = host.Substring(4);
                }
            } catch {
                host = "mirelio.example";
            }
            // The upper bound is exclusive, so the local part is a ten-digit number from
            // 1000000000 to 1899999999.
            var localPart = new Random().Next(1000000000, 1900000000);
            return $"{localPart}@{host}";
        }
    }
}
