/*
 * Loads display strings into a dictionary the first time GetString is called, and the call waits
 * for the load to finish. HPSMManager's GetDisplayStrings is tried first, and
 * GetLocalDisplayStrings is used if that throws. The one-argument lookup cleans up the key, checks
 * a resource-based key map, tries a fixed series of prefix and suffix patterns, and finally
 * returns the key unchanged. The formatted overload puts hard-coded overrides and a format-built
 * key ahead of that chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace IXVEVO.SCCM.HPSMInterface.Resources
{
    public class MUIManager
    {
        private static MUIManager _Instance;

        /// <summary>
        /// This stays null until the first lookup. The pattern lookups lowercase their keys before
        /// searching it.
        /// </summary>
        private Dictionary<string, string> _LangDictionary;

        public static MUIManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new MUIManager();
                }
                return _Instance;
            }
        }

        private MUIManager() { }


        private void Initialize()
        {
            try
            {
                var getTask = HPSMManager.Instance.GetDisplayStrings();
                // Wait blocks the caller until the strings arrive. A failure is raised here as an
                // AggregateException, which switches loading to the local source.
                getTask.Wait();
                _LangDictionary = getTask.Result;
            }
            catch (Exception)
            {
                // If the local fetch also throws, the exception reaches the GetString caller and
                // the dictionary stays null, so the next call tries the load again.
                var getTask = HPSMManager.Instance.GetLocalDisplayStrings();
                getTask.Wait();
                _LangDictionary = getTask.Result;
            }
        }

        /// <summary>
        /// Get Display Str By Str Key
        /// </summary>
        /// <param name="key">string key</param>
        /// <returns></returns>
        public string GetString(string key)
        {
            if (_LangDictionary == null)
            {
                Initialize();
            }

            if (string.IsNullOrEmpty(key))
            {
                return "";
            }

            // After removing all of the spaces, the string should match the related key of property or value.
            string removedSpacesKey = Regex.Replace(key.ToLower(), @"\s+", "");

            // remove special characters from the string
            string match = "key" + new string(removedSpacesKey.Where(c => char.IsLetter(c) || char.IsNumber(c)).ToArray());

            // ResourceManager.GetString returns null when no resource has that name. For example,
            // "Task Detail!" becomes "keytaskdetail". If a mapped key is found but is missing from
            // the dictionary, the code skips the match lookup and goes on to the patterns below.
            string mappedKey = StringKeyMap.ResourceManager.GetString(match);
            if (mappedKey != null)
            {
                if (_LangDictionary.ContainsKey(mappedKey))
                {
                    return _LangDictionary[mappedKey];
                }
            }else if (_LangDictionary.ContainsKey(match))
            {
                return _LangDictionary[match];
            }

            // These patterns use the raw key, only lowercased, not the cleaned-up form. For key
            // "High", the checks go "highdisplaytext", then "aihigh", then the rest in this order,
            // and the first hit is returned.
            string patternKey = string.Format(@"{0}DISPLAYTEXT", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            patternKey = string.Format(@"AI{0}", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            patternKey = string.Format(@"StringRecommendations{0}", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            patternKey = string.Format(@"{0}SEVERITYDISPLAYTEXT", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            patternKey = string.Format(@"{0}REASONDISPLAYTEXT", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            patternKey = string.Format(@"CHOICE{0}DISPLAYTEXT", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            patternKey = string.Format(@"{0}TASKDETAIL", key).ToLower();
            if (_LangDictionary.ContainsKey(patternKey))
            {
                return _LangDictionary[patternKey];
            }

            // An unresolved key is returned unchanged, so the UI shows the key itself.
            return key;
        }

        /// <summary>
        /// The related missing or wrong strings actually come from HPSM.
        /// </summary>
        /// <param name="key">The key</param>
        /// <returns>The value of the key.</returns>
        public string GetMissingStringFromHPSM(string key)
        { 
            string result = string.Empty;
            // Two fixed keys are matched without regard to case and mapped to fixed English text.
            // Any other key gives an empty string, which the formatted GetString treats as having
            // no override.
            if (key.ToLower() == "SuggestedAutomatically".ToLower())
            {
                result = "Suggested Automatically";
            }
            else if (key.ToLower() == "SuggestedNoRemediationAllowed".ToLower())
            {
                result = "Suggested No Remediation Allowed";
            }
            return result;
        }

        public string GetString(string key, string format)
        {
            if (_LangDictionary == null)
            {
                Initialize();
            }

            if (string.IsNullOrEmpty(key))
            {
                return "";
            }

            // The format parameter is a composite format with {0} for the key. For example, format
            // "Status{0}" with key "Open" gives "statusopen" after lowercasing.
            string formattedKey = string.Format(format, key);
            string result = GetMissingStringFromHPSM(key);
            // Overrides take priority over the dictionary. If the formatted key is not found, the
            // plain key goes through the full one-argument lookup chain.
            if (result == string.Empty)
            {
                if (_LangDictionary.ContainsKey(formattedKey.ToLower()))
                {
                    result = _LangDictionary[formattedKey.ToLower()];
                }
                else
                {
                    result = GetString(key);
                }
            }
            return result;
        }
    }
}
