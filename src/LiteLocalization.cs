/*
 * Keeps one process-wide UI language in static state and returns fixed strings for it. Init
 * restores the language saved under LANG_KEY once per run. SetLang changes the language in memory
 * only, and SaveLang writes it back as a lowercase code that Init can read again. Every text
 * getter checks the current language when it is called, so a switch takes effect on the next
 * fetch.
 */
using System;
using UnityEngine;

public class LiteLocalization
{

    public enum Lang
    {
        RU,

        EN,

        TR
    }

    public const string LANG_KEY = "saved_lang";

    /// <summary>
    /// Starts as RU, the enum's first member, until Init or SetLang changes it.
    /// </summary>
    private static Lang lang;

    private static bool inited;



    public static void Init()
    {
        if (inited) return;
        inited = true;
        // An empty default stands for no saved key; the length check below then skips SetLang, so
        // the language stays RU.
        string savedLang = PlayerPrefs.GetString(LiteLocalization.LANG_KEY, "");
        Debug.Log("LiteLocalization. savedLang=" + savedLang);
        if (savedLang.Length > 0)
        {
            SetLang(savedLang);
        }
    }

    /// <summary>
    /// Stores the current language as "en", "tr" or "ru", the codes SetLang(string) maps back; e.g.
    /// lang TR saves "tr", and a later Init restores TR. The SetLang calls reassign the value it
    /// already holds.
    /// </summary>
    public static void SaveLang()
    {
        string langStr = "en";
        if (lang == Lang.EN)
        {
            LiteLocalization.SetLang(Lang.EN);
            langStr = "en";
        }
        else if (lang == Lang.TR)
        {
            LiteLocalization.SetLang(Lang.TR);
            langStr = "tr";
        }
        else
        {
            LiteLocalization.SetLang(Lang.RU);
            langStr = "ru";
        }
        PlayerPrefs.SetString(LiteLocalization.LANG_KEY, langStr);
        PlayerPrefs.Save();
    }

    public static void SetLang(Lang needLang)
    {
        LiteLocalization.lang = needLang;
    }


    /// <summary>
    /// Only the exact lowercase strings "ru" and "tr" select RU and TR here; "RU", "de" or an empty
    /// string all end in EN.
    /// </summary>
    public static void SetLang(string needLang)
    {
        if (needLang.Equals("ru") ||  needLang.Equals(SystemLanguage.Russian) || needLang.Equals(SystemLanguage.Ukrainian) || needLang.Equals(SystemLanguage.Belarusian))
        {
            Debug.Log("-->(SET RU)");
            LiteLocalization.SetLang(Lang.RU);
            
        }
        else if (needLang.Equals("tr") || needLang.Equals(SystemLanguage.Turkish))
        {
            Debug.Log("-->(SET TR)");
            LiteLocalization.SetLang(Lang.TR);
            
        }
        else
        {
            Debug.Log("-->(SET EN)");
            LiteLocalization.SetLang(Lang.EN);
            
        }
    }


    public static Lang GetLang()
    {
        return lang;
    }


    public static string Loading()
    {
        if (lang == Lang.RU) return "Загрузка...";
        if (lang == Lang.TR) return "Yükleniyor...";
        return "Loading...";
    }

    //______________________ tutor ____________________

    public static string Tutor1()
    {
        // Tutor texts have only Russian and English variants, so TR gets the English one.
        if (lang == Lang.RU) return "A / D — наклоняй мир!";
        
        return ("A / D — rotate world!");
    }

    public static string Tutor2()
    {
        if (lang == Lang.RU) return "Пробел — прыжок!";

        return ("Press Space to jump!");
    }

    public static string Tutor3()
    {
        if (lang == Lang.RU) return "Прыгни сверху на Печеньку!";

        return ("Jump!");
    }

    public static string Tutor4()
    {
        if (lang == Lang.RU) return "Нажми E, чтобы стать крошкой!";

        return ("Press E!");
    }

    public static string Tutor5()
    {
        if (lang == Lang.RU) return "Пролезь в щель! У тебя есть 30 секунд!";

        return ("Go throw");
    }

    public static string Tutor6()
    {
        if (lang == Lang.RU) return "Нажми E, чтобы вернуть размер!";

        return ("Press E!");
    }

    

    /// <summary>
    /// Maps index 0 to 5 onto Tutor1 to Tutor6, e.g. 2 gives Tutor3; any other index, negative
    /// included, gives an empty string.
    /// </summary>
    public static string Tutor(int index)
    {
        if (index == 0) return Tutor1();
        if (index == 1) return Tutor2();
        if (index == 2) return Tutor3();
        if (index == 3) return Tutor4();
        if (index == 4) return Tutor5();
        if (index == 5) return Tutor6();

        return "";
    }

    //_________________ Jam10 ______________
    public static string Jam10Tutor1()
    {

        // The Jam10 texts ignore lang and always return Russian.
        return ("Тема джема 'Враг это ты', так что загрузи свое фото.");
    }

    public static string Jam10Tutor2()
    {

        return ("Обрежь фото: перемещай угловые маркеры, затем жми 'Вырезать'");
    }
    public static string Jam10Tutor3()
    {

        return ("Теперь жми 'Играть'!");
    }

    public static string Jam10TutorGame1()
    {
        return ("Зажми и тяни, чтобы целиться. Отпусти, чтобы выстрелить.");
    }
}
