/*
 * Converts game ticks, counted at 60 per real second, into calendar parts, rates and localized
 * text for a calendar of 1800-tick days, 28-day months and 12-month years. Init must run first: it
 * loads the translated unit words into the static fields that every text formatter interpolates.
 * The formatters share one pattern. Negative input gives "-". Otherwise the input is split by the
 * largest unit it exceeds into whole years, months and days, with remainders taken from a float
 * modulus. The other methods scale seconds or ticks into day or month amounts, or format money and
 * heights.
 */
using UnityEngine;

public static class NumberExtensions
{
   public const int dayTicks = 1800; // 30 (seconds per min) * 60 (minutes per hour)
   public const int daysInWeek = 7;
   public const int daysInMonth = 28;

   public const int weekTicks = dayTicks * daysInWeek; //7 days per week
   public const int monthTicks = dayTicks * daysInMonth; //28 days per month
   /// <summary>
   /// A year is 604800 ticks; the formatters compare their input against this and monthTicks to
   /// pick a branch.
   /// </summary>
   public const int yearTicks = monthTicks * 12;

   /// <summary>
   /// Caches the translated unit words, since the formatters never read the localization manager
   /// themselves; call it before any formatter, and again to pick up a new language.
   /// </summary>
   public static void Init()
   {
      wordDay = I2.Loc.LocalizationManager.GetTranslation("Day");
      wordDays = I2.Loc.LocalizationManager.GetTranslation("Days");
      wordDaysShort = I2.Loc.LocalizationManager.GetTranslation("DayShort");
      wordMonth = I2.Loc.LocalizationManager.GetTranslation("Month");
      wordMonths = I2.Loc.LocalizationManager.GetTranslation("Months");
      wordMonthsShort = I2.Loc.LocalizationManager.GetTranslation("MonthShort");
      wordYear = I2.Loc.LocalizationManager.GetTranslation("Year");
      wordYears = I2.Loc.LocalizationManager.GetTranslation("Years");
      wordYearsShort = I2.Loc.LocalizationManager.GetTranslation("YearShort");
   }
   
   public static int ToGameTimeDay(this int gameTicks)
   {
      // Gives the day of the month, from 1 to 28. 3600 ticks is day index 2, giving 3, and 50400
      // ticks wraps to index 0, giving 1.
      return Mathf.FloorToInt(gameTicks / (float)dayTicks) % daysInMonth + 1; //day count starts at 1;
   }

   public static int ToGameTimeMonth(this int gameTicks)
   {
      // Gives the month of the year, from 1 to 12. 50400 ticks gives 2, and 604800 ticks wraps to
      // 1.
      return Mathf.FloorToInt(gameTicks / (float)monthTicks) % 12 + 1; //month count starts at 1;
   }

   public static int ToGameTimeYear(this int gameTicks)
   {
      // Rounds up rather than down, so 1 to 604800 ticks give year 1, 604801 gives 2, and 0 gives
      // 0.
      return Mathf.CeilToInt(gameTicks / (float)yearTicks); //year count starts at 1;
   }
   
   public static string FormatGameTime(this float seconds)
   {
      // Seconds become ticks at 60 per second, rounded to the nearest tick, so 30 seconds formats
      // as one day.
      return FormatGameTime(Mathf.RoundToInt(seconds * 60));
   }

   public static string FormatGameTime(this int totalTicks)
   {
      if (totalTicks < 0)
      {
         return "-";
      }

      // The test is strictly greater, so exactly 604800 ticks falls to the month branch and shows
      // as 12 months. For 700000 ticks: years is 1, yearFrac is 95200, months is 1, and the 44800
      // remainder gives 24 whole days, each followed by its short word.
      if (totalTicks > yearTicks)
      {
         int years = Mathf.FloorToInt(totalTicks / (float)yearTicks); //year count starts at 1
         float yearFrac = totalTicks % (float)yearTicks;
         int months = Mathf.FloorToInt(yearFrac / monthTicks);
         // Integer division by dayTicks truncates, so a partial day is dropped.
         int days = Mathf.FloorToInt(yearFrac % monthTicks) / dayTicks;
         if (months == 0)
         {
            return days == 0
               ? $"{years} {(years == 1 ? wordYear : wordYears)}"
               : $"{years}{wordYearsShort} {days}{wordDaysShort}";
         }

         return days == 0
            ? $"{years}{wordYearsShort} {months}{wordMonthsShort}"
            : $"{years}{wordYearsShort} {months}{wordMonthsShort} {days}{wordDaysShort}";
      }
      
      // This bound includes exactly one month, so 50400 ticks shows as 1 with the plural month
      // word; the Short and Wordy variants send that value to the day branch instead.
      if (totalTicks >= monthTicks)
      {
         int months = Mathf.FloorToInt(totalTicks / (float)monthTicks);
         int days = Mathf.FloorToInt(totalTicks % (float)monthTicks) / dayTicks;

         return days == 0
            ? $"{months} {wordMonths}"
            : $"{months}{wordMonthsShort} {days}{wordDaysShort}";
      }

      
      {
         // Below a month only whole days show, so anything under 1800 ticks reads as 0 days.
         int days = Mathf.FloorToInt(totalTicks / (float)dayTicks);
         return $"{days}{wordDaysShort}";
      }
   }

   /// <summary>
   /// Splits the input the same way as FormatGameTime, but every unit uses its short word, even a
   /// whole year or a whole month.
   /// </summary>
   public static string FormatGameTimeShort(this int totalTicks)
   {
      if (totalTicks < 0)
      {
         return "-";
      }

      if (totalTicks > yearTicks)
      {
         int years = Mathf.FloorToInt(totalTicks / (float)yearTicks); //year count starts at 1
         float yearFrac = totalTicks % (float)yearTicks;
         int months = Mathf.FloorToInt(yearFrac / monthTicks);
         int days = Mathf.FloorToInt(yearFrac % monthTicks) / dayTicks;
         if (months == 0)
         {
            return days == 0
               ? $"{years}{wordYearsShort}"
               : $"{years}{wordYearsShort} {days}{wordDaysShort}";
         }

         return days == 0
            ? $"{years}{wordYearsShort} {months}{wordMonthsShort}"
            : $"{years}{wordYearsShort} {months}{wordMonthsShort} {days}{wordDaysShort}";
      }
      
      // Exactly 50400 ticks is not above this bound, so it reads as 28 days.
      if (totalTicks > monthTicks)
      {
         int months = Mathf.FloorToInt(totalTicks / (float)monthTicks);
         int days = Mathf.FloorToInt(totalTicks % (float)monthTicks) / dayTicks;

         return days == 0
            ? $"{months}{wordMonthsShort}"
            : $"{months}{wordMonthsShort} {days}{wordDaysShort}";
      }

      
      {
         int days = Mathf.FloorToInt(totalTicks / (float)dayTicks);
         return $"{days}{wordDaysShort}";
      }
   }

   /// <summary>
   /// Spells out every unit and uses the singular word only for a count of exactly 1. Parts are
   /// truncated, not rounded, so 5399 ticks gives 2 days.
   /// </summary>
   public static string FormatGameTimeRoundedWordy(this int totalTicks)
   {
      if (totalTicks < 0)
      {
         return "-";
      }

      if (totalTicks > yearTicks)
      {
         int years = Mathf.FloorToInt(totalTicks / (float)yearTicks); //year count starts at 1
         float yearFrac = totalTicks % (float)yearTicks;
         int months = Mathf.FloorToInt(yearFrac / monthTicks);
         int days = Mathf.FloorToInt(yearFrac % monthTicks) / dayTicks;
         if (months == 0)
         {
            return days == 0
               ? $"{years} {(years == 1 ? wordYear : wordYears)}"
               : $"{years} {(years == 1 ? wordYear : wordYears)} {days} {(days == 1 ? wordDay : wordDays)}";
         }

         return days == 0
            ? $"{years} {(years == 1 ? wordYear : wordYears)} {months} {(months == 1 ? wordMonth : wordMonths)}"
            : $"{years} {(years == 1 ? wordYear : wordYears)} {months} {(months == 1 ? wordMonth : wordMonths)} {days} {(days == 1 ? wordDay : wordDays)}";
      }
      
      if (totalTicks > monthTicks)
      {
         int months = Mathf.FloorToInt(totalTicks / (float)monthTicks);
         int days = Mathf.FloorToInt(totalTicks % (float)monthTicks) / dayTicks;

         return days == 0
            ? $"{months} {(months == 1 ? wordMonth : wordMonths)}"
            : $"{months} {(months == 1 ? wordMonth : wordMonths)} {days} {(days == 1 ? wordDay : wordDays)}";
      }

      
      {
         int days = Mathf.FloorToInt(totalTicks / (float)dayTicks);
         return $"{days} {(days == 1 ? wordDay : wordDays)}";
      }
   }
   
   public static string FormatGameTimeDayFractionWordy(this int totalTicks)
   {
      // 2700 ticks gives 1.5. The word is always plural, negative input gets no special case, and
      // "0.0" uses the current culture's decimal separator.
      float days = totalTicks / (float)dayTicks;

      return $"{days.ToString("0.0")} {wordDays}";
   }

   /// <summary>
   /// Unlike the rounded wordy formatter, the year branch always shows months, even 0. The suffix
   /// always follows a space, which leaves a trailing space when it is empty.
   /// </summary>
   public static string FormatGameTimeWordy(this int totalTicks, string suffix = "")
   {
      if (totalTicks < 0)
      {
         return "-";
      }
      
      if (totalTicks > yearTicks)
      {
         int years = Mathf.FloorToInt(totalTicks / (float)yearTicks); //year count starts at 1
         float yearFrac = totalTicks % (float)yearTicks;
         int months = Mathf.FloorToInt(yearFrac / monthTicks);
         float days = Mathf.Floor(yearFrac % monthTicks) / dayTicks;
         // Keeps one decimal by truncation. A 2700-tick remainder is 1.5 days, and 2790 ticks is
         // 1.55 days, shown as 1.5.
         days = (int)(days * 10f) / 10f;
         
         return $"{years} {(years == 1 ? wordYear : wordYears)} {months} {(months == 1 ? wordMonth : wordMonths)} {days.ToString("0.#")} {(days == 1f ? wordDay : wordDays)} {suffix}";            
      }
      
      if (totalTicks > monthTicks)
      {
         int months = Mathf.FloorToInt(totalTicks / (float)monthTicks);
         // Multiplying and dividing by 10 cancel before the int cast, so days are whole and "0.#"
         // prints no decimal.
         int days = (int)((Mathf.Floor(totalTicks % (float)monthTicks) / dayTicks) * 10f / 10f);

         return $"{months} {(months == 1 ? wordMonth : wordMonths)} {days.ToString("0.#")} {(days == 1 ? wordDay : wordDays)} {suffix}";
      }

      {
         int days = (int)((totalTicks / (float)dayTicks) * 10f / 10f);
         // A new NumberFormatInfo is culture-independent, so the digits here do not follow the
         // player's locale.
         return $"{days.ToString("0.#", new System.Globalization.NumberFormatInfo())} {(days == 1 ? wordDay : wordDays)} {suffix}";
      }
   }

   [System.Obsolete]
   public static int ToRealWorldSeconds(this int gameTicks)
   {
      return Mathf.CeilToInt(gameTicks / 60);
   }
   
   [System.Obsolete]
   public static int ToRealWorldMinutes(this int gameTicks)
   {
      // Uses 3600 ticks per real minute, so 7200 ticks give 2.
      return Mathf.CeilToInt(gameTicks / 60 / 60);
   }

   [System.Obsolete]
   public static int ToRealWorldMinutesFromSeconds(this int gameSeconds)
   {
      // Treats the input as seconds, so 120 give 2.
      return Mathf.CeilToInt(gameSeconds / 60);
   }
   
   public static float ToGameMonthRateFromSeconds(this float amount)
   {
      // A zero duration returns 0 instead of the infinity that float division by zero would give.
      if (Mathf.Approximately(amount, 0f)) return 0f;
      // Counts how many periods of the given length fit into one game month. 30 seconds is 1800
      // ticks, so 50400 / 1800 = 28.
      return monthTicks / (amount * 60f);
   }
   
   public static float ToGameMonthFromSeconds(this float amount)
   {
      // 840 seconds is 50400 ticks, which is one month.
      return amount * 60f / monthTicks;
   }

   [System.Obsolete]
   public static int ToTicksFromGameDays(this int days)
   {
      return dayTicks * days;
   }

   public static float ToGameDayRateFromTicks(this int ticks)
   {
      // Counts periods per game day, so 900 ticks gives 2.
      return dayTicks / (float)ticks;
   }

   public static float ToGameDayRateFromSeconds(this float amount)
   {
      if (Mathf.Approximately(amount, 0f)) return 0f;
      
      // 15 seconds is 900 ticks, which gives 2 per day.
      return dayTicks / (amount * 60f);
   }
   
   public static float ToGameDaysFromSeconds(this float amount)
   {
      // 45 seconds is 2700 ticks, which is 1.5 days.
      return amount * 60f / dayTicks;
   }

   public static string ToGameDaysDisplayFromSeconds(this float amount)
   {
      return (amount * 60f / dayTicks).ToString("0.0");
   }

   [System.Obsolete]
   public static string ToSpeedDisplay(this float amount)
   {
      // An amount of 0.25 shows as "25.0".
      return (amount* 100f).ToString("0.0");
   }

   [System.Obsolete]
   public static float ToGameDays(this int ticks)
   {
      return ticks / (float)dayTicks;
   }

   [System.Obsolete]
   public static int ToTicksFromSeconds(this float seconds)
   {
      return Mathf.RoundToInt(seconds * 60f);
   }

   public static string ToCashMoneyDisplay(this float amount)
   {
      // Drops a zero decimal: 12 shows as "12" and 12.34 as "12.3".
      return amount.ToString("0.#");
   }

   public static string ToCashMoneyDisplay(this float amount, bool canAfford)
   {
      // Passes the same text, together with canAfford, to the string extension ToCashMoney.
      return amount.ToString("0.#").ToCashMoney(canAfford);
   }

   public static float ToWorldHeight(this int height)
   {
      return height * FloorTileLayerRender.HEIGHT_SCALE;
   }

   /// <summary>
   /// These are filled only by Init. Until then they are null, and string interpolation renders
   /// null as empty text.
   /// </summary>
   private static string wordDay;
   private static string wordDays;
   private static string wordDaysShort;
   private static string wordMonth;
   private static string wordMonths;
   private static string wordMonthsShort;
   private static string wordYear;
   private static string wordYears;
   private static string wordYearsShort;
}
