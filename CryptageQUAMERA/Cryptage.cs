/*
 * Scrambles a badge string whose last character is a digit into a string of decimal digits of the
 * same length, and turns it back. Crypte puts the characters before that digit into two groups of
 * alternate positions. The digit decides which group comes first: 0–4 or 5–9. Crypte then turns
 * each character into the last decimal digit of its code plus all later codes, each raised by 10.
 * DeCrypte rebuilds the characters from the end backwards and undoes the regrouping. Only digit
 * characters survive a round trip, because each position keeps a single decimal digit.
 */
using System;

namespace CryptageQUAMERA
{
   public class Cryptage

   {

       public static string DeCrypte(string val)
       {

           string _clef = "@";
           int lgval = val.Length;
           int _tempInt;

           // Walks backwards so each digit is undone once the characters after it are known; _clef
           // holds those, seeded with the '@' that Crypte appends.
           for (int i = lgval - 1; i >= 0; i--)
           {
               _tempInt = val[i] - 36;
               for (int j = _clef.Length - 1; j >= 0; j--)
               {
                   // Agrees mod 10 with Crypte's sums, and the while keeps the value in 0–9: if
                   // '5' was followed only by '@', Crypte emits '7'; here 55-36=19, 19-54=-35,
                   // raised to 5.
                   _tempInt -= _clef[j] - 10;
                   while (_tempInt < 0)
                       _tempInt += 10;
               }
               _clef = ((char)(_tempInt + 48)).ToString() + _clef;
           }
           string _cr = "";
           // Drops the trailing '@', leaving the regrouped body followed by the order digit.
           for (int i = 0; i < _clef.Length - 1; i++)
           {
               _cr += _clef[i];
           }

           _clef = _cr;
           int lgClef = _clef.Length;

           // An empty val leaves _clef empty, so this index throws.
           int _sttOrder = _clef[_clef.Length-1] - 48;

           string _tempStr = "";


           if (_sttOrder >= 0 && _sttOrder <= 4)
           {
               // Odd i reads the front half and even i the back half, undoing Crypte's
               // even-positions-first order; the final pick is discarded below.
               for (int i = 1; i <= lgClef; i++)
               {
                   if (i % 2 == 0)
                   {
                       _tempStr = _tempStr + _clef[lgClef / 2 + i / 2 - 1].ToString();
                   }
                   else
                   {
                       _tempStr = _tempStr + _clef[i / 2].ToString();
                   }
               }
           }
           else if (_sttOrder >= 5 && _sttOrder <= 9)
           {
               for (int i = 1; i <= lgClef; i++)
               {
                   if (i % 2 == 1)
                   {
                       // Mirror case: the front half held the odd positions.
                       _tempStr = _tempStr + _clef[(lgClef - 1) / 2 + i / 2].ToString();
                   }
                   else
                   {
                       _tempStr = _tempStr + _clef[i / 2 - 1].ToString();
                   }
               }
           }

           string badge = "";
           // Skips the last pick and re-appends the order digit.
           for (int i = 0; i < _tempStr.Length - 1; i++)
           {
               if (_tempStr[i] != ' ')
               {
                   badge += _tempStr[i].ToString();
               }
           }
           badge +=  ((char)(_sttOrder + 48)).ToString();
           return badge;
       }

       public static string Crypte(string Badge)
       {

           string val = string.Empty;

           // An empty Badge throws here. If the last character is not a digit, neither branch
           // runs, so only that character and '@' are encoded.
           int stt = Badge[Badge.Length - 1] - 48;
           string _tempStr = string.Empty;

           if (stt >= 0 && stt <= 4)
           {
               for (int i = 0; i < Badge.Length - 1; i++)
               {
                   if ((i + 1) % 2 == 1)
                   {
                       _tempStr = _tempStr + Badge[i].ToString();
                   }
               }
               for (int i = 0; i < Badge.Length - 1; i++)
               {
                   if ((i + 1) % 2 == 0)
                   {
                       _tempStr = _tempStr + Badge[i].ToString();
                   }
               }
           }
           else if (stt >= 5 && stt <= 9)
           {
               for (int i = 0; i < Badge.Length - 1; i++)
               {
                   if ((i + 1) % 2 == 0)
                   {
                       _tempStr = _tempStr + Badge[i].ToString();
                   }
               }
               for (int i = 0; i < Badge.Length - 1; i++)
               {
                   if ((i + 1) % 2 == 1)
                   {
                       _tempStr = _tempStr + Badge[i].ToString();
                   }
               }
           }

           _tempStr = _tempStr + Convert.ToChar(stt + 48).ToString();
           _tempStr = _tempStr + "@";

           // The '@' is added to later sums but never emitted, so the output has Badge.Length
           // digits.
           for (int i = 0; i < _tempStr.Length - 1; i++)
           {
               int v = _tempStr[i];
               

               for (int j = i + 1; j < _tempStr.Length; j++)
               {
                   v = v + _tempStr[j] + 10;

               }
               v = v % 10;

               val += (Convert.ToChar(v + 48)).ToString();

           }


           return val;
       }
   }
   
}
