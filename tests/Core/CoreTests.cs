/*
 * Covers small core helpers. DBHelper's insert and update builders run against a temporary SQLite
 * file, MyEventBus delivers and stops delivering, ConfirmChoice has a default value, and
 * ReadAloudContent.highlightPhrase handles HTML that contains a script.
 */
using System.Data.SQLite;
using DalveRix.Util.DB;
using DalveRix.Views.Dialogs;
using MireLio.Model;
using MireLio.Util;
using Xunit;

public class CoreTests
{
    [Fact]
    public void DBHelperInsertsOnlyFillableColumnsAndUpdatesByWhere()
    {
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        using var cnn = new SQLiteConnection("Data Source=" + file);
        cnn.Open();
        new SQLiteCommand("CREATE TABLE t (id INTEGER PRIMARY KEY, name TEXT, score INT, secret TEXT)", cnn).ExecuteNonQuery();

        // secret is on the object but not in the fillable list, so the insert must leave it NULL.
        // The apostrophe checks that the value reaches the row unchanged.
        var row = new { name = "O'Brien", score = 7, secret = "x" };
        var fillable = new[] { "name", "score" };
        var insert = new SQLiteCommand(DBHelper.prepareInsertQuery("t", row, fillable), cnn);
        DBHelper.fillParams(insert, row, fillable);
        insert.ExecuteNonQuery();

        // The first object supplies the SET columns and the second the WHERE, so the parameters of
        // both must be filled before execution.
        var update = new SQLiteCommand(DBHelper.prepareUpdateQuery("t", new { score = 9 }, new { id = 1 }), cnn);
        DBHelper.fillParams(update, new { score = 9 }, null);
        DBHelper.fillParams(update, new { id = 1 }, null);
        update.ExecuteNonQuery();

        using var reader = new SQLiteCommand("SELECT name, score, secret FROM t", cnn).ExecuteReader();
        Assert.True(reader.Read());
        Assert.Equal("O'Brien", reader.GetString(0));
        Assert.Equal(9, reader.GetInt32(1));
        // A NULL secret proves the column outside the fillable list was left out of the insert.
        Assert.True(reader.IsDBNull(2));
    }

    [Fact]
    public void EventBusDeliversToSubscribersUntilTheyUnsubscribe()
    {
        var received = new List<EventMessage>();
        Action<EventMessage> handler = received.Add;
        MyEventBus.subscribe(handler);
        MyEventBus.post(new EventMessage(EventMessageType.ANSWER_SELECT, "exam"));
        // After unsubscribing, the second post must not reach the handler, so exactly one message
        // is received.
        MyEventBus.unSubscribe(handler);
        MyEventBus.post(new EventMessage(EventMessage.EVENT_SUBMIT_EXAM, null));

        var only = Assert.Single(received);
        // The message posted with type ANSWER_SELECT carries the eventId
        // EVENT_QUESTION_ANSWER_SELECTED.
        Assert.Equal(EventMessage.EVENT_QUESTION_ANSWER_SELECTED, only.eventId);
        Assert.Equal("exam", only.data);
    }

    [Fact]
    public void ConfirmChoiceSetByNoButtonReadsNegative()
    {
        // showChoice returns its unset field when the window closes with no button pressed.
        Assert.Equal(ConfirmChoice.Negative, default(ConfirmChoice));
    }

    [Fact]
    public void ReadAloudHighlightsTextAfterAScriptThatComparesWithLessThan()
    {
        // The "a < b" inside the script must not be read as a tag. The script is kept verbatim,
        // and only the visible phrase is wrapped in a span inside its p.
        string html = MireLio.Util.ReadAloud.ReadAloudContent.highlightPhrase("<script>if (a < b) x();</script><p>Visible text</p>", "Visible text");
        Assert.Contains(">Visible text</span></p>", html);
        Assert.StartsWith("<script>if (a < b) x();</script>", html);
    }
}
