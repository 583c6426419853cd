/*
 * Holds one social-network user's profile and fills it from one of two sources. One is a nested
 * string-to-object dictionary keyed like a Facebook graph response. The other is a SimpleJSON node
 * whose string values may still carry surrounding quotes, which RemoveQuotes strips. Fields absent
 * from the source keep their defaults (null, 0, false). ToString gives a one-line dump for logs,
 * and the static helpers work on friend lists by uid.
 */
using System;
using UnityEngine;
using System.Text;

using System.Collections.Generic;
using SimpleJSON;

namespace NordeRen
{
    public class SocUserInfo
    {
        public string uid;
        public long age;
        public string birthday;
        public string firstName;
        public string lastName;
        public string gender;
        public bool hasEmail;
        public string locale;
        public string name;
        public string online;
        public string pic1;
        public string pic2;
        public string pic3;
        public string city;
        public string country;
        public string countryCode;
        public string countryName;

        #region Constructors
        public SocUserInfo() 
        {
        }

        /// <summary>
        /// this constructor is used for Facebook
        /// </summary>
        /// <param name="fbDataDict"></param>
        public SocUserInfo(IDictionary<string, object> fbDataDict) 
        {
            if (fbDataDict.ContainsKey("id"))
            {
                uid = fbDataDict["id"].ToString();
            }

            if (fbDataDict.ContainsKey("age_range"))
            {
                Dictionary<string, object> ageDict = fbDataDict["age_range"] as Dictionary<string, object>;
                if (ageDict.ContainsKey("min"))
                {
                    age = Convert.ToInt32(ageDict["min"]);
                }

                if (ageDict.ContainsKey("max"))
                {
                    if (age > 0)
                    {
                        age += Convert.ToInt32(ageDict["max"]);
                        age = age / 2;
                    }
                    else
                    {
                        age = Convert.ToInt32(ageDict["max"]);
                    }
                }
            }

            if (fbDataDict.ContainsKey("birthday"))
            {
                birthday = fbDataDict["birthday"].ToString();
            }

            if (fbDataDict.ContainsKey("first_name"))
            {
                firstName = fbDataDict["first_name"].ToString();
            }

            if (fbDataDict.ContainsKey("last_name"))
            {
                lastName = fbDataDict["last_name"].ToString();
            }

            if (fbDataDict.ContainsKey("gender"))
            {
                gender = fbDataDict["gender"].ToString();
            }

            // This source never sets hasEmail, online, countryCode or countryName: hasEmail is
            // false and online null.
            hasEmail = false;

            if (fbDataDict.ContainsKey("locale"))
            {
                locale = fbDataDict["locale"].ToString();
            }

            if (fbDataDict.ContainsKey("name"))
            {
                name = fbDataDict["name"].ToString();
            }

            online = null;

            if (fbDataDict.ContainsKey("picture"))
            {
                // All three picture fields get the same URL from picture.data.url, one size only.
                pic1 = ((fbDataDict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"].ToString();
                pic2 = ((fbDataDict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"].ToString();
                pic3 = ((fbDataDict["picture"] as Dictionary<string, object>)["data"] as Dictionary<string, object>)["url"].ToString();
            }

            if (fbDataDict.ContainsKey("location"))
            {
                // City and country are read from a location dictionary nested inside the top-level
                // location entry.
                Dictionary<string, object> locationDict = (fbDataDict["location"] as Dictionary<string, object>)["location"] as Dictionary<string, object>;
                if (locationDict.ContainsKey("city"))
                {
                    city = locationDict["city"].ToString();
                }

                if (locationDict.ContainsKey("country"))
                {
                    country = locationDict["country"].ToString();
                }
            }
        }

        #endregion Constructors

        #region Public methods
        /// <summary>
        /// Each present value is unquoted. age must parse as an Int32 or Int32.Parse throws.
        /// has_email is true only for the exact text "true" after unquoting. Each picture field
        /// prefers its pic_N key and falls back to the size-named key.
        /// </summary>
        public SocUserInfo(JSONNode jsonResultNode)
        {
            if (jsonResultNode["uid"] != null)
            {
                uid = RemoveQuotes(jsonResultNode["uid"]);
            }
            if (jsonResultNode["birthday"] != null)
            {
                birthday = RemoveQuotes(jsonResultNode["birthday"]);
            }
            if (jsonResultNode["age"] != null)
            {
                age = Int32.Parse(RemoveQuotes(jsonResultNode["age"]));
            }
            if (jsonResultNode["name"] != null)
            {
                name = RemoveQuotes(jsonResultNode["name"]);
            }
            if (jsonResultNode["first_name"] != null)
            {
                firstName = RemoveQuotes(jsonResultNode["first_name"]);
            }
            if (jsonResultNode["last_name"] != null)
            {
                lastName = RemoveQuotes(jsonResultNode["last_name"]);
            }
            if (jsonResultNode["has_email"] != null)
            {
                hasEmail = RemoveQuotes(jsonResultNode["has_email"]) == "true" ? true : false;
            }
            if (jsonResultNode["locale"] != null)
            {
                locale = RemoveQuotes(jsonResultNode["locale"]);
            }
            if (jsonResultNode["online"] != null)
            {
                online = RemoveQuotes(jsonResultNode["online"]);
            }
            if (jsonResultNode["gender"] != null)
            {
                gender = RemoveQuotes(jsonResultNode["gender"]);
            }

            if (jsonResultNode["pic_1"] != null)
            {
                pic1 = RemoveQuotes(jsonResultNode["pic_1"]);
            }
            else if (jsonResultNode["pic50x50"] != null)
            {
                pic1 = RemoveQuotes(jsonResultNode["pic50x50"]);
            }

            if (jsonResultNode["pic_2"] != null)
            {
                pic2 = RemoveQuotes(jsonResultNode["pic_2"]);
            }
            else if (jsonResultNode["pic128max"] != null)
            {
                pic2 = RemoveQuotes(jsonResultNode["pic128max"]);
            }

            if (jsonResultNode["pic_3"] != null)
            {
                pic3 = RemoveQuotes(jsonResultNode["pic_3"]);
            }
            else if (jsonResultNode["pic190x190"] != null)
            {
                pic3 = RemoveQuotes(jsonResultNode["pic190x190"]);
            }

            JSONNode loc = jsonResultNode["location"];
            if (loc != null)
            {
                if (loc["city"] != null)
                {
                    // Location values use SimpleJSON's implicit string conversion and are not
                    // passed through RemoveQuotes.
                    city = loc["city"];
                }

                if (loc["country"] != null)
                {
                    country = loc["country"];
                }
                if (loc["countryCode"] != null)
                {
                    countryCode = loc["countryCode"];
                }
                if (loc["countryName"] != null)
                {
                    countryName = loc["countryName"];
                }           
            }
        }

        public override string ToString()
        {
            StringBuilder res = new StringBuilder("[OKUser uid=" + uid + ": ");
            res.Append("age = " + age + ", ");
            res.Append("birthday = " + birthday + ", ");
            res.Append("firstName = " + firstName + ", ");
            res.Append("lastName = " + lastName + ", ");
            res.Append("gender = " + gender + ", ");
            res.Append("hasEmail = " + hasEmail + ", ");
            res.Append("locale = " + locale + ", ");
            res.Append("name = " + name + ", ");
            res.Append("online = " + online + ", ");
            res.Append("pic1 = " + pic1 + ", ");
            res.Append("pic2 = " + pic2 + ", ");
            res.Append("pic3 = " + pic3 + ", ");
            res.Append("city = " + city + ", ");
            res.Append("countryCode = " + countryCode + ", ");
            res.Append("countryName = " + countryName + ", ");
            res.Append("country = " + country + "]");
            return res.ToString();
        }
        #endregion Public methods

        #region Private methods
        /// <summary>
        /// Strips at most one quote from each end: "\"abc\"" becomes "abc". A lone "\"" becomes
        /// empty, and null or empty text is returned unchanged.
        /// </summary>
        private static string RemoveQuotes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            if (text[0] == '"')
            {
                text = text.Remove(0, 1);
            }

            if (text.Length > 0 && text[text.Length - 1] == '"')
            {
                text = text.Remove(text.Length - 1);
            }

            return text;
        }
        #endregion Private methods

        #region Public static methods
        /// <summary>
        /// The array has one slot per friend, in list order; a friend with a null uid gives a null
        /// entry.
        /// </summary>
        public static string[] GetIds(List<SocUserInfo> friends)
        {
            string[] ids = new string[friends.Count];
            for (int i = 0; i < friends.Count; ++i)
                ids[i] = friends[i].uid;
            return ids;
        }

        /// <summary>
        /// Find the user by OK id in the friends list
        /// </summary>
        /// <param name="okID"></param>
        /// <returns></returns>
        public static SocUserInfo GetWithOkID(string okID, List<SocUserInfo> friends)
        {
            /* Invalid input */
            if (String.IsNullOrEmpty(okID) || okID == "empty" || friends == null || friends.Count == 0)
            {
                return null;
            }

            SocUserInfo searchedUser = null;

            // Returns the first friend whose uid matches exactly (ordinal, case-sensitive string
            // equality), or null when none does.
            for (int i = 0; i < friends.Count; ++i)
            {
                searchedUser = friends[i] as SocUserInfo;

                if (searchedUser.uid == okID)
                {
                    return searchedUser;
                }
            }

            return null;
        }
        #endregion Public static methods
    }
}
