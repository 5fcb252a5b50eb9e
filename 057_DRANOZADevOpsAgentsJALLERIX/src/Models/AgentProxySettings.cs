namespace DRANOZA.DevOps.Agents.JALLERIX.Models
{
    /// <summary>
    /// Proxy the agent's own HttpClient goes through when no client is handed in.
    /// </summary>
    public class AgentProxySettings
    {
        public string Address { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
