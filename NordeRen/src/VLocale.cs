/*
 * Holds the current language's text table and resolves string IDs to display text. On Init, if no
 * LANG preference exists, the system language is mapped to a Locale.Lang (falling back to EN) and
 * written to VConfigs.Lang. The stored file named LOCALE_ plus that language, such as LOCALE_FR,
 * is then deserialized into a Locale if it exists. ConfigLoader calls LoadLocaleData again after
 * downloading configs. Text returns the ID itself whenever no translation is available.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TypeDefs.General;
using TypeDefs.Utils;
using TypeDefs.Character;

namespace NordeRen
{
    public class VLocale : AMonoSingleton<VLocale>
    {
        private Locale _locale = null;

        // Mapping to our custom lang enum
        public readonly Dictionary<SystemLanguage, Locale.Lang> localeMapping = new Dictionary<SystemLanguage, Locale.Lang>
        {
            { SystemLanguage.English,            Locale.Lang.EN    },
            { SystemLanguage.Russian,            Locale.Lang.RU    },
            { SystemLanguage.German,             Locale.Lang.DE    },
            { SystemLanguage.Spanish,            Locale.Lang.ES_EU    },
            { SystemLanguage.Portuguese,         Locale.Lang.PT_BR },
            { SystemLanguage.ChineseSimplified,  Locale.Lang.ZH_S  },
            { SystemLanguage.ChineseTraditional, Locale.Lang.ZH_T  },
            { SystemLanguage.French,             Locale.Lang.FR    },
            { SystemLanguage.Japanese,           Locale.Lang.JA    },
            { SystemLanguage.Korean,             Locale.Lang.KO    },
            { SystemLanguage.Italian,            Locale.Lang.IT    },
            { SystemLanguage.Polish,             Locale.Lang.PL    },
            { SystemLanguage.Turkish,            Locale.Lang.TR    },
            { SystemLanguage.Vietnamese,         Locale.Lang.VI    },
            { SystemLanguage.Thai,               Locale.Lang.TH    },
            { SystemLanguage.Indonesian,         Locale.Lang.ID    }
        };

        public bool LocaleFileExists
        {
            get
            {
                string filename = "LOCALE_" + AMonoSingleton<VConfigs>.Instance.Lang;
                return AMonoSingleton<VConfigs>.Instance.DoesFileExist(filename);
            }
        }

        public Locale.Lang CurrentLang
        {
            get
            {
                // Until a locale file has loaded, this logs an error and reports EN.
                if (_locale != null)
                {
                    return _locale.lang;
                }
                else
                {
                    GameLogger.Log("No _locale in VLocale", GameLogger.LogLevel.ERROR);
                    return Locale.Lang.EN;
                }
            }
        }

        protected override void Init()
        {
            base.Init();
            if (!PlayerPrefs.HasKey("LANG"))
            {
                AMonoSingleton<VConfigs>.Instance.Lang = localeMapping.ContainsKey(Application.systemLanguage) ? localeMapping[Application.systemLanguage] : Locale.Lang.EN;
            }
            LoadLocaleData();
        }

        protected override bool DontDOnLoad { get { return true; } }

        public void LoadLocaleData()
        {
            // When no file for the current language is stored, nothing changes and any previously
            // loaded table stays in use.
            if (LocaleFileExists)
            {
                InitLocaleData();
            }
        }

        public void InitLocaleData()
        {
            string filename = "LOCALE_" + AMonoSingleton<VConfigs>.Instance.Lang;
            byte[] locale_array = AMonoSingleton<VConfigs>.Instance.LoadConfigFile(filename);
            if (locale_array != null)
            {
                _locale = Serializable<Locale>.FromByteArray(locale_array);
                // Writes the language recorded inside the file back to VConfigs, so the file's own
                // value replaces the one that selected the file.
                AMonoSingleton<VConfigs>.Instance.Lang = _locale.lang;
            }
            else
            {
                GameLogger.Log("Unable to load LOCALE DATA! ", GameLogger.LogLevel.ERROR);
            }
        }

        public string Text(string strID)
        {
            // With no table loaded, the raw ID is returned unchanged; a null ID returns null.
            if (_locale == null || strID == null)
            {
                return strID;
            }

            // Try to find corresponding text by using strID as a key
            string text = null;
            if (!_locale.entries.TryGetValue(strID, out text))
            {
                text = strID;
            }
            return text;
        }

        public string[] GetGearMFText(Modifier mf)
        {
            // Returns the modifier's localized name, looked up as SID_MOD_ plus the type plus
            // _NAME, and its signed amount: 3 becomes "+3" and 0 becomes "+0", while -5 stays "-5"
            // because the number already carries its minus sign.
            string[] res = new string[2];
            res[0] = Text("SID_MOD_" + mf.type + "_NAME");
            string strSign = "+";
            if (mf.amount < 0)
            {
                strSign = string.Empty;
            }
            res[1] = strSign + mf.amount;

            return res;
        }
    }
}
