/*
 * Stand-in for the inRiver remoting client's query types: a search is a list of field criteria
 * joined with And or Or, which the in-memory PIM evaluates against stored field values.
 */
using System.Collections.Generic;

namespace inRiver.Remoting.Query
{
    public enum Operator
    {
        Equal
    }

    public enum Join
    {
        And,
        Or
    }

    public class Criteria
    {
        public string FieldTypeId { get; set; }
        public Operator Operator { get; set; }
        public object Value { get; set; }
    }

    public class Query
    {
        public List<Criteria> Criteria { get; set; } = new List<Criteria>();
        public Join Join { get; set; }
    }
}
