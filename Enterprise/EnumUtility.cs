namespace Enterprise
{
    using System;
    using System.Collections.Generic;
    using Enterprise.Validation;

    /// <summary>Implements a utility class supporting the enum type that allows convenient access to useful operations.</summary>
    /// <typeparam name="T">Specifies the enumeration type for the utility</typeparam>
    public static class EnumUtility<T>
    {
        /// <summary>Static construcotr that is only called one time before any interaction with the class </summary>
        static EnumUtility()
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException(String.Format("Type '{0}' is not enumeration", typeof(T).FullName));
            }
        }

        /// <summary>Returns the enumeration value from parsing the value string that matches the enumeration type</summary>
        /// <param name="value">The string literal to parse</param>
        /// <param name="ignoreCase">Specifies whether the case matters</param>
        /// <returns>The enumeration type that represents the literal value passed to the method</returns>
        public static T Parse(string value, bool ignoreCase)
        {
            ArgumentValidation.CheckForEmptyString(value, "value");
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>Returns the enumeration value from parsing the value string that matches the enumeration type</summary>
        /// <param name="value">The string literal to parse</param>
        /// <returns>The enumeration type that represents the literal value passed to the method</returns>
        public static T Parse(string value)
        {
            return Parse(value, true);
        }

        /// <summary>Gets all the enumeration values of the type that the EnumUtility was constructed with</summary>
        /// <returns>List generator of all the enumeration values</returns>
        public static T[] GetValues()
        {
            Array values = Enum.GetValues(typeof(T));
            List<T> collection = new List<T>(values.Length);
            foreach (T value in values)
            {
                collection.Add(value);
            }

            return collection.ToArray();
        }

        /// <summary>Based on a value returns whether it is a valid enum item or not</summary>
        /// <param name="value">The value such as a literal string to check</param>
        /// <returns>True is the value exists in the enumeration </returns>
        public static bool IsDefined(object value)
        {
            ArgumentValidation.CheckForNullReference(value, "value");
            return Enum.IsDefined(typeof(T), value);
        }
    }
}
