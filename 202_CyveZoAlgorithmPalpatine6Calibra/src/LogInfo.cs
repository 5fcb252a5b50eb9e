using CyveZo.Ratatosk;

namespace CyveZo.Algorithm.Palpatine6.Calibration
{
    /// <summary>
    /// Represents the information related to a calibration log.
    /// </summary>
    struct LogInfo
    {
        /// <summary>
        /// A log entry pairs a variable name with the Calculation that produces its logged value.
        /// </summary>
        internal string varName;
        internal int logType;
        internal string varNameInLog;
        internal string comment;
        internal Calculation calculation;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogInfo"/> struct.
        /// </summary>
        /// <param name="varName">Name of the var EDT.</param>
        /// <param name="calculation">The calculation for the log.</param>
        internal LogInfo(string varName, Calculation calculation)
        {
            this.varName = varName;
            // The short constructor leaves the log name and comment empty and the log type at 0,
            // so entries built this way carry only the name and the calculation.
            this.varNameInLog = "";

            this.comment = "";
            this.logType = 0;
            this.calculation = calculation;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogInfo"/> struct.
        /// </summary>
        /// <param name="varName">Name of the var EDT.</param>
        /// <param name="name4log">The name4log in the log.</param>
        /// <param name="comment">The comment for the log</param>
        internal LogInfo(string varName, int logType, string name4log, string comment, Calculation calculation)
        {
            // Every field is taken as given, with no check for null or for an empty name.
            this.varName = varName;
            this.logType = logType;
            this.varNameInLog = name4log;
            this.comment = comment;
            this.calculation = calculation;
        }
    }
}
