/*
 * Spells amounts out in Portuguese words. GetValor handles whole numbers up to 1,999,999 by
 * splitting them into groups of three digits. GetClasseNumerica spells one group below a thousand,
 * and GetDezenasUnidades spells values below a hundred, composing tens and units and caching each
 * result in the shared table. GetValorMonetario adds currency units and cents on top.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace VELTADEX.UTL
{
    public class NumExtenso
    {
        /// <summary>
        /// Number-to-word table; GetDezenasUnidades adds composed tens such as 21 at runtime, so
        /// the dictionary grows and is shared between threads.
        /// </summary>
        private static IDictionary<uint, string> _cacheValores = new ConcurrentDictionary<uint, string>();

        static NumExtenso()
        {
            _cacheValores.Add(0, "zero");
            _cacheValores.Add(1, "um");
            _cacheValores.Add(2, "dois");
            _cacheValores.Add(3, "três");
            _cacheValores.Add(4, "quatro");
            _cacheValores.Add(5, "cinco");
            _cacheValores.Add(6, "seis");
            _cacheValores.Add(7, "sete");
            _cacheValores.Add(8, "oito");
            _cacheValores.Add(9, "nove");
            _cacheValores.Add(10, "dez");
            _cacheValores.Add(11, "onze");
            _cacheValores.Add(12, "doze");
            _cacheValores.Add(13, "treze");
            _cacheValores.Add(14, "catorze");
            _cacheValores.Add(15, "quinze");
            _cacheValores.Add(16, "dezasseis");
            _cacheValores.Add(17, "dezassete");
            _cacheValores.Add(18, "dezoito");
            _cacheValores.Add(19, "dezanove");
            _cacheValores.Add(20, "vinte");
            _cacheValores.Add(30, "trinta");
            _cacheValores.Add(40, "quarenta");
            _cacheValores.Add(50, "cinquenta");
            _cacheValores.Add(60, "sessenta");
            _cacheValores.Add(70, "setenta");
            _cacheValores.Add(80, "oitenta");
            _cacheValores.Add(90, "noventa");
            _cacheValores.Add(100, "cem");
            _cacheValores.Add(200, "duzentos");
            _cacheValores.Add(300, "trezentos");
            _cacheValores.Add(400, "quatrocentos");
            _cacheValores.Add(500, "quinhentos");
            _cacheValores.Add(600, "seiscentos");
            _cacheValores.Add(700, "setecentos");
            _cacheValores.Add(800, "oitocentos");
            _cacheValores.Add(900, "novecentos");
            _cacheValores.Add(1000, "mil");
            _cacheValores.Add(1000000, "um milhão");
        }

        /// <summary>
        /// Fills the four currency slots with the euro and cêntimo names.
        /// </summary>
        public static string GetValorMonetario(decimal num) => GetValorMonetario(num, new string[] {"euro", "euros", "cêntimo", "cêntimos" });
        /// <summary>
        /// moeda holds singular unit, plural unit, singular cent, plural cent in that order. Any
        /// exception, or units that GetValor cannot spell, yields null.
        /// </summary>
        private static string GetValorMonetario(decimal num, string[] moeda)
        {
            try
            {
                string valorTxt = string.Empty, centTxt = string.Empty;
                // Rounds to two decimals with the default banker's rounding, then drops the sign,
                // so -2.5 and 2.5 produce the same words. Example 1.05: valor is 1 and cents is 5,
                // giving "Um euro e cinco cêntimos".
                num = Math.Round(num, 2);
                UInt32 valor = (UInt32)Math.Truncate(Math.Abs(num));
                UInt32 cents = (UInt32)((Math.Abs(num) % 1m) * 100);
                if (cents > 0)
                {
                    centTxt = GetDezenasUnidades(cents);
                    centTxt += cents == 1 ? $" {moeda[2]}" : $" {moeda[3]}";
                }

                // GetValor returns null above 1,999,999, which ends the whole conversion with
                // null. An amount too large for UInt32 throws in the cast above and also ends in
                // null through the catch.
                valorTxt = GetValor(valor);
                if (valorTxt is null) return null;
                valorTxt += valor == 1 ? $" {moeda[0]}" : $" {moeda[1]}";

                if(!string.IsNullOrWhiteSpace(valorTxt) 
                    && valor > 0 
                    && !string.IsNullOrWhiteSpace(centTxt))
                {
                    return $"{valorTxt} e {centTxt}";
                }
                else if(!string.IsNullOrWhiteSpace(centTxt))
                {
                    // Below one unit only the cents are returned. For example, 0.5 gives
                    // "cinquenta cêntimos" without "Zero euros", in lowercase because only
                    // GetValor capitalises.
                    return centTxt;
                }
                return valorTxt;
            }
            catch
            {
                return null;
            }
        }

        public static string GetValor(UInt32 num)
        {
            string valorTxt = string.Empty;
            // Exact table hits cover 0 to 20, round tens and hundreds, 1000 and 1000000, plus any
            // two-digit value already composed.
            if (_cacheValores.ContainsKey(num))
            {
                valorTxt = _cacheValores[num];
            }

            else if (num < 1000)
            {
                valorTxt = GetClasseNumerica(num);
            }
            else
            {
                // Above a thousand, the last three digits are spelled alone and the rest by group,
                // and a zero final group is dropped. Example 2021: ult3 is 21 and num is 2, giving
                // "dois mil e vinte e um". A final group of 100 or more is joined with a comma
                // instead, as in 2500, "dois mil, quinhentos".
                UInt32 ult3 = num %  1000;
                num = num / 1000;

                valorTxt = GetClasseNumerica(ult3);
                if (string.Compare(valorTxt, "zero") == 0) valorTxt = string.Empty;

                if (num < 1000)
                {
                    valorTxt = GetClasseNumerica(num) + " mil" + (string.IsNullOrEmpty(valorTxt) ? string.Empty : (ult3 < 100 ? " e " : ", ") + valorTxt);
                }
                else
                {
                    UInt32 milhares = num % 1000;
                    num = num / 1000;
                    if (milhares > 0) valorTxt = GetClasseNumerica(milhares) + " mil" + (string.IsNullOrEmpty(valorTxt) ? string.Empty : (ult3 < 100 ? " e " : ", ") + valorTxt);

                    // Only a millions digit of exactly 1 is supported, and any larger value
                    // returns null. Example 1000005: milhares is 0, which leaves "cinco" and gives
                    // "Um milhão, cinco".
                    if (num == 1)
                    {
                        valorTxt = "um milhão, " + valorTxt;
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            if (!string.IsNullOrWhiteSpace(valorTxt))
            {
                // Subtracting 32 turns a leading ASCII lowercase letter into uppercase, so "dois"
                // becomes "Dois".
                valorTxt = (char)(valorTxt[0] - 32) + valorTxt.Substring(1);
            }
            return valorTxt;
        }

        private static string GetClasseNumerica(uint num)
        {
            string valorTxt = string.Empty;
            if (num < 100)
            {
                valorTxt = GetDezenasUnidades(num);
            }
            else if (_cacheValores.ContainsKey(num))
            {
                valorTxt = _cacheValores[num];
            }
            else
            {
                // Hundreds from 101 to 199 use "cento", and the others use the round-hundred word.
                // For example, 150 gives "cento e cinquenta" and 250 gives "duzentos e cinquenta".
                valorTxt = num < 200 ? "cento" : _cacheValores[(num / 100) * 100];
                valorTxt += " e ";
                valorTxt += GetDezenasUnidades(num % 100);
            }
            return valorTxt;
        }

        private static string GetDezenasUnidades(uint num)
        {
            string valorTxt = string.Empty;
            // Values of 100 or more yield an empty string rather than an error.
            if (num >= 100)
            {
                return string.Empty;
            }
            if (_cacheValores.ContainsKey(num))
            {
                return _cacheValores[num];
            }
            else if (num <= 20)
            {
                valorTxt = _cacheValores[num];
            }
            else
            {
                // Composes tens and units and stores the result, so 47 becomes "quarenta e sete"
                // and later lookups of 47 hit the table directly.
                uint unid = num % 10;
                uint dez = (num / 10) * 10;
                valorTxt = _cacheValores[dez];
                if (unid != 0)
                {
                    valorTxt += " e " + _cacheValores[unid];
                }

                _cacheValores[num] = valorTxt;
            }
            return valorTxt;
        }
    }
}
