/*
 * Checks the JSON converters behind Parse.Deserialize for folder logic, test browsers and
 * generator data, and the Messenger's delivery rules. Each test works from literal JSON or fresh
 * recipients, and the Messenger test keeps to its own context name so other registrations on
 * Messenger.Default do not reach it.
 */
using System.Collections.Generic;
using System.Linq;
using RainforestExcavator.Core;
using RainforestExcavator.Services.Rainforest.JsonObjects;
using RainforestExcavator.UI.Messenger;
using Xunit;

namespace RainforestExcavator.Tests
{
    public class JsonAndMessengerTests
    {
        [Fact]
        public void LogicConverterGivesEachConditionTheOperatorAfterIt()
        {
            // The logic array alternates condition and operator, and each condition takes the
            // operator that follows it. So "and" lands on tag a, and the last condition, b, has
            // nothing after its final colon.
            var folder = Parse.Deserialize<Folder>("{\"id\": 3, \"title\": \"Smoke\", \"logic\": [{\"tag\": \"a\", \"inclusive\": true}, \"and\", {\"tag\": \"b\", \"inclusive\": false}]}");
            Assert.Equal(new[] { "a:True:and", "b:False:" }, folder.logic.Select(l => $"{l.tag}:{l.inclusive}:{l.@operator}"));
            // An empty logic array comes back as null, not as an empty list.
            Assert.Null(Parse.Deserialize<Folder>("{\"logic\": []}").logic);
        }

        [Fact]
        public void LogicConverterRefusesAnOperatorWhereAConditionBelongs()
        {
            // An operator standing where a condition must be is not skipped; it throws a
            // ServiceException with Error.Undetermined.
            var e = Assert.Throws<ServiceException>(() => Parse.Deserialize<Folder>("{\"logic\": [\"and\", {\"tag\": \"a\", \"inclusive\": true}]}"));
            Assert.Equal(Error.Undetermined, e.Error);
        }

        [Fact]
        public void BrowserConverterKeepsTheEnabledBrowsersNames()
        {
            // Only the browser whose state is enabled is kept, reduced to its name string, and
            // serializing writes the plain list of names back.
            var test = Parse.Deserialize<Test>("{\"id\": 5, \"browsers\": [{\"name\": \"chrome_1440_900\", \"state\": \"enabled\"}, {\"name\": \"ie9_1440_900\", \"state\": \"disabled\"}]}");
            Assert.Equal(new[] { "chrome_1440_900" }, test.browsers);
            Assert.Equal("{\"browsers\":[\"chrome_1440_900\"]}", Parse.Serialize(new { test.browsers }));
        }

        [Fact]
        public void DataConverterFlattensEveryRowIntoNameValuePairs()
        {
            // Each row object becomes one name/value pair per property, kept in row order. Rows
            // with 2 and 1 properties give 3 pairs, and the number 7 comes out as text.
            var generator = Parse.Deserialize<Generator>("{\"id\": 1, \"data\": [{\"user\": \"bob\", \"age\": 7}, {\"user\": \"ann\"}]}");
            Assert.Equal(new[] { "user=bob", "age=7", "user=ann" }, generator.data.Select(d => $"{d.name}={d.value}"));
        }

        [Fact]
        public void MessengerDeliversByContextAndMessageType()
        {
            var received = new List<string>();
            var recipient = new object();
            // Both string handlers share one recipient and one context; the int handler is
            // registered for another message type.
            Messenger.Default.Register<string>(recipient, received.Add, "MessengerTest");
            Messenger.Default.Register<string>(recipient, m => received.Add("second " + m), "MessengerTest");
            Messenger.Default.Register<int>(new object(), n => received.Add("int"), "MessengerTest");

            Messenger.Default.Send("hello", "MessengerTest");
            Messenger.Default.Send("elsewhere", "OtherContext");
            Messenger.Default.Unregister(recipient, "MessengerTest");
            Messenger.Default.Send("after", "MessengerTest");

            // Only "hello" arrives. The second registration on the same recipient adds no second
            // delivery, OtherContext has no listener, the int handler ignores strings, and after
            // Unregister the message "after" reaches no one.
            Assert.Equal(new[] { "hello" }, received);
        }
    }
}
