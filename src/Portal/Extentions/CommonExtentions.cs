/*
 * Extension helpers for strings and objects: email checks through the data-annotations email rule,
 * null-to-empty conversion, null tests, two-character prefixes and item-by-item list cloning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;

namespace Portal.Extentions
{
    public static class CommonExtention
    {
        public static bool IsValidEmailAddress(this string address)
        {
            if (address == null)
                return false;
            else
                return new EmailAddressAttribute().IsValid(address);
        }

        /// <summary>
        /// Throws for a null string or one shorter than two characters; "AB12" gives "AB".
        /// </summary>
        public static string GetFirstTwoChar(this string value)
        {
            return value.Substring(0, 2);
        }

        /// <summary>
        /// Each item's own Clone decides how deep the copy goes; the result is a new list built
        /// with ToList.
        /// </summary>
        public static List<T> Clone<T>(this IEnumerable<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }


        public static string EmptyNull(this string str)
        {
            return str ?? "";
        }


        public static bool IsNotNull(this object Object)
        {

            return Object != null ? true : false;
        }
    }
}
