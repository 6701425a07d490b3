using System;

namespace GarvaNex.Watcher.Services
{
    public static class CardService
    {
        /// <summary>
        /// Парсинг номера магнитного ключа из строки
        /// Например, из строки 'ФИО(86854)' возвращается '86854'
        /// </summary>
        /// <param name="personName">Строка из которую парсим - строка формата: 'ФИО(ключ)'</param>
        public static long ParseCardNumber(string personName)
        {
            long result = -1;

            try
            {
                var index = personName.IndexOf('(');

                // Index 0 also counts as no bracket, so a name that starts with '(' returns -1.
                // The text between brackets assumes ')' is the last character: 'Name(86854)' gives
                // '86854'.
                if (index > 0)
                {
                    // Берем строку между скобками
                    personName = personName.Substring(index + 1, personName.Length - index - 2);
                }
                else
                {
                    // Скобок нет
                    return result;
                }

                // Empty brackets, as in 'Name()', return -1 instead of throwing.
                if (String.IsNullOrEmpty(personName))
                {
                    return result;
                }

                // Пробуем преобразовать в число
                result = long.Parse(personName);

            }
            catch (Exception e)
            {
                // Null input, a short string such as '(' or non-digit text all end here and are
                // rethrown as one plain Exception with the inner message only.
                throw new Exception($"Failed to parse card number in personData: {e.Message}");
            }

            return result;
        }
    }
}
