/*
 * Converts SQL Server connection records both ways between MSSQLConnectionDetails, the
 * SQLProConnectionDetails form that MSSQLRecentConnectionHelper saves and loads, and
 * MSSQLDatabaseConnectionDetails, the form the rest of the MSSQL code works with. Each converter
 * builds a new list, copies the shared fields through the base CopyFrom or CopyTo, and then sets
 * AuthenticationType itself.
 */
using SQLPro.Core.Business;
using SQLPro.Core.Models;
using System.Collections.Generic;

namespace SQLPro.MSSQLCore.Business
{
    public class MSSQLConnectionDetails : SQLProConnectionDetails
    {
        public MSSQLDatabaseAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Converts a list of MSSQLDatabaseConnectionDetails to this type
        /// </summary>
        /// <param name="toConvertArray"></param>
        /// <returns></returns>
        public static IEnumerable<MSSQLConnectionDetails> FromDBCs(
            IEnumerable<MSSQLDatabaseConnectionDetails> toConvertArray)
        {
            // The whole result is built before returning, so the input is enumerated once. An
            // empty input yields an empty list, and a null input throws when the foreach starts.
            List<MSSQLConnectionDetails> convertedConnectionDetails = new List<MSSQLConnectionDetails>();

            foreach (MSSQLDatabaseConnectionDetails dbc in toConvertArray)
            {
                MSSQLConnectionDetails connectionDetails = new MSSQLConnectionDetails();
                connectionDetails.CopyFrom(dbc);

                connectionDetails.AuthenticationType = dbc.AuthenticationType;

                convertedConnectionDetails.Add(connectionDetails);
            }

            return convertedConnectionDetails;
        }

        /// <summary>
        /// Converts a list of this type to MSSQLDatabaseConnectionDetails
        /// </summary>
        /// <param name="toConvertArray"></param>
        /// <returns></returns>
        public static IEnumerable<MSSQLDatabaseConnectionDetails> ToDBCs(
            IEnumerable<MSSQLConnectionDetails> toConvertArray)
        {
            // Mirror of FromDBCs: it creates one new MSSQLDatabaseConnectionDetails per input item
            // and keeps the input order.
            List<MSSQLDatabaseConnectionDetails> dbcs = new List<MSSQLDatabaseConnectionDetails>();

            foreach (MSSQLConnectionDetails connectionDetails in toConvertArray)
            {
                MSSQLDatabaseConnectionDetails dbc = new MSSQLDatabaseConnectionDetails();
                connectionDetails.CopyTo(dbc);

                dbc.AuthenticationType = connectionDetails.AuthenticationType;

                dbcs.Add(dbc);
            }

            return dbcs;
        }
    }
}
