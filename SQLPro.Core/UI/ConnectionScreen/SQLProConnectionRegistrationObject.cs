using SQLPro.Core.Business;

namespace SQLPro.Core.UI.ConnectionScreen
{
    /// <summary>
    /// An object that can be registered
    /// </summary>
    public abstract class SQLProConnectionRegistrationObject
    {
        /// <summary>
        /// Title - which displays when you 'right-click' and add new connection.
        /// </summary>
        public abstract string Title { get; }

        /// <summary>
        /// The sample database helper
        /// </summary>
        public abstract ISQLProSampleHelper SampleHelper { get; }

        /// <summary>
        /// The recent connection helper
        /// </summary>
        public abstract SQLProRecentConnectionHelper RecentConnectionHelper { get; }

        /// <summary>
        /// Creation of our connection window.
        /// </summary>
        /// <returns></returns>
        public abstract SQLProEditConnectionWindow CreateNewConnectionWindow();

    }
}
