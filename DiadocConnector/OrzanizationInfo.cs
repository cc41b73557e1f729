/*
 * Name, Inn and BoxId of a counteragent, as MyCounterAgents fills them.
 */
namespace DiadocConnector
{
    public class OrzanizationInfo
    {
        public string Name { get; set; }
        public string Inn { get; set; }
        public string BoxId { get; set; }
    }
}
