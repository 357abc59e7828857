/*
 * Test mirrors a test's JSON: id, title, start uri, description, browsers read through
 * BrowserConverter, tags, elements and variables, plus extras. Each TestElement wraps an
 * ElementDocumentation and derives its type from whether that documentation carries an id. A
 * variable is a plain name and value.
 */
namespace RainforestExcavator.Services.Rainforest.JsonObjects
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RainforestExcavator.Core;
    using RainforestExcavator.Services;
    using System.Collections.Generic;

    public class Test
    {
        public string id { get; set; }
        public string title { get; set; }
        public string start_uri { get; set; }
        public string description { get; set; }
        [JsonConverter(typeof(BrowserConverter))]
        public List<string> browsers { get; set; }
        public List<string> tags { get; set; }
        public List<TestElement> elements { get; set; }
        public List<TestVariable> variables { get; set; }

        //remaining properties (to set)
        [JsonExtensionData]
        public IDictionary<string, JToken> extras { get; set; }
    }

    public class TestElement
    {
        public bool redirection { get; set; }
        public string type { get; set; }
        //step or testcase
        public ElementDocumentation element { get; set; }

        public TestElement(ElementDocumentation element, bool redirect)
        {
            this.element = element;
            redirection = redirect;
            // A null id marks a plain step. Any id means the element refers to another test.
            if (element.id == null)
            {
                type = "step";
            }
            else
            {
                type = "test";
            }
        }
    }

    public class ElementDocumentation
    {
        //test id or step
        public int? id { get; set; }
        //title
        public string action { get; set; }
        //null for test file, but required for step file
        public string response { get; set; }

        public ElementDocumentation(int? id, string action, string response)
        {
            // Steps need an expected response. The constructor throws Error.EmptyExpectedResult
            // only when both the response is empty and the id is null, so test references may
            // leave the response empty.
            if(string.IsNullOrEmpty(response) && id==null)
            {
                throw new ServiceException(Error.EmptyExpectedResult);
            }

            this.id = id;
            this.action = action;
            this.response = response;
        }

        //remaining properties (to set)
        [JsonExtensionData]
        public IDictionary<string, JToken> extras { get; set; }
    }

    public class TestVariable
    {
        public string name { get; set; }
        public string value { get; set; }
    }
}
