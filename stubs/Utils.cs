// Stand-in for the GeneXus runtime's date, string and logging utilities, which no registry here
// serves: only the members that src/ calls.
using GeneXus.Application;
using System;
using System.Globalization;

namespace GeneXus.Utils {
   public static class DateTimeUtil
   {
      private static readonly string[] spanishDays = { "Domingo", "Lunes", "Martes", "Miércoles", "Jueves", "Viernes", "Sábado" };

      public static DateTime Today( IGxContext context )
      {
         return DateTime.Today;
      }

      // Sunday = 1 ... Saturday = 7.
      public static short Dow( DateTime date )
      {
         return (short)((int)date.DayOfWeek + 1);
      }

      // The weekday's name; "spa", Spanish, is the one language called for.
      public static string CDow( DateTime date, string language )
      {
         return spanishDays[(int)date.DayOfWeek];
      }

      public static DateTime DAdd( DateTime date, int days )
      {
         return date.AddDays(days);
      }

      public static int Hour( DateTime date )
      {
         return date.Hour;
      }

      public static int Minute( DateTime date )
      {
         return date.Minute;
      }
   }

   public static class StringUtil
   {
      public static string Upper( string s )
      {
         return s.ToUpperInvariant();
      }

      // From is 1-based.
      public static string Substring( string s, int from, int length )
      {
         int start = Math.Min(from - 1, s.Length);
         return s.Substring(start, Math.Min(length, s.Length - start));
      }

      public static string Trim( string s )
      {
         return s.Trim();
      }

      // Right-aligned in length characters, with the given number of decimals.
      public static string Str( decimal value, int length, int decimals )
      {
         return Math.Round(value, decimals).ToString("F" + decimals, CultureInfo.InvariantCulture).PadLeft(length);
      }
   }

   public class LocalUtil
   {
      // Picture code 2, the one called for, is day/month/two-digit year.
      public string DToC( DateTime date, int picture, string separator )
      {
         return date.ToString("dd'" + separator + "'MM'" + separator + "'yy", CultureInfo.InvariantCulture);
      }
   }

   public static class GXUtil
   {
      public static void SaveToEventLog( string source, Exception e )
      {
         Console.Error.WriteLine(source + ": " + e);
      }
   }
}
