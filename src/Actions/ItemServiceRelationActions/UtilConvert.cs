/*
 * String extension that parses a DateTime with the current culture and, if that throws, retries
 * with en-GB rules, which read numeric dates day first.
 */
using System;
using System.Globalization;

namespace TestSyncLibrary.Actions.ItemServiceRelationActions
{
    public static class UtilConvert
    {
        public static DateTime ToDateTime(this string currentDate)
        {
            DateTime result = DateTime.Now;

            try
            {
                result = Convert.ToDateTime(currentDate);

            }
            catch (Exception)
            {

                try
                {
                    result = Convert.ToDateTime(currentDate, new System.Globalization.CultureInfo("en-GB", true));

                }
                catch (Exception ex)
                {

                    System.Console.WriteLine("Failed to convert datetime");
                    // When both parses fail, a console message is written and the second exception
                    // is rethrown.
                    throw ex;
                }
            }

            return result;

        }
    }
}
