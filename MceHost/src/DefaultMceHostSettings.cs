namespace MceHost
{
    /// <summary>
    /// The host's settings; Global is null while the defaults are in use.
    /// </summary>
    public class DefaultMceHostSettings
    {
        private static DefaultMceHostSettings global;
        private string bindTo;

        public static DefaultMceHostSettings Global
        {
            get { return global; }
            set { global = value; }
        }

        /// <summary>
        /// The address the channels and the file server listen on; null listens on all of them.
        /// </summary>
        public string BindTo
        {
            get { return bindTo; }
            set { bindTo = value; }
        }

        internal static string CurrentBindTo
        {
            get { return global == null ? null : global.BindTo; }
        }
    }
}
