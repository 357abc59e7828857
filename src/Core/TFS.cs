namespace RainforestExcavator.Core
{
    /// <summary>
    /// The TFS calls that Operations makes, on the session's connection.
    /// </summary>
    public class TFS
    {
        private readonly Operations operations;
        private readonly Session session;

        public TFS(Operations operations, Session session)
        {
            this.operations = operations;
            this.session = session;
        }
    }
}
