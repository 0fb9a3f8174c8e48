/*
 * Converts in both directions between the Postgres connection-details objects used at runtime and
 * the PostgresConnectionDetails form used for saving. Each conversion builds a new list of new
 * objects, filled through CopyFrom or CopyTo, and an empty input gives an empty list.
 */
using System;
using System.Collections.Generic;
using Jalsanix.Core.Models;
using SQLPro.Core.Business;
using SQLPro.Core.Models;

namespace SQLPro.PostgresCore.Business
{
    public class PostgresConnectionDetails : SQLProConnectionDetails
    {
        static public IEnumerable<PostgresConnectionDetails> FromDBCs(IEnumerable<PostgresDatabaseConnectionDetails> toConvertArray)
        {
            var returnArray = new List<PostgresConnectionDetails>();

            foreach (var thisDBC in toConvertArray)
            {
                var newConnectionDetails = new PostgresConnectionDetails();
                newConnectionDetails.CopyFrom(thisDBC);
                returnArray.Add(newConnectionDetails);
            }

            return returnArray;
        }

        static public IEnumerable<PostgresDatabaseConnectionDetails> ToDBCs(IEnumerable<PostgresConnectionDetails> toConvertArray)
        {
            var returnArray = new List<PostgresDatabaseConnectionDetails>();

            foreach (var thisConnectionDetail in toConvertArray)
            {
                var newDBC = new PostgresDatabaseConnectionDetails();
                thisConnectionDetail.CopyTo(newDBC);
                returnArray.Add(newDBC);
            }

            return returnArray;
        }
    }
}
