/*
 * Builds one Session and one Operations, hands both to a new TFS, then points Operations back at
 * that same TFS and Session so all three share them.
 */
using RainforestExcavator.Services;

namespace RainforestExcavator.Core
{
    public class Operator
    {
        public Session Session { get; }
        public Operations Operations { get; }
        public TFS TFS { get; }

        public Operator()
        {
            Session = new Session();
            Operations = new Operations();
            TFS = new TFS(Operations, Session);

            // These are set after the TFS exists, because TFS takes Operations as a constructor
            // argument.
            Operations.TFS = TFS;
            Operations.Session = Session;
        }        
    }
}
