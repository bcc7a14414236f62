namespace Enterprise
{
    using System;

    public static class Lang
    {
        /// <summary>True when value is neither null nor equal to nullValue.</summary>
        public static bool IsNotNull(object value, object nullValue)
        {
            return value != null && !Equals(value, nullValue);
        }

        public static bool Blank(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static object GetLockObject()
        {
            return new object();
        }

        public static T NullTo<T>(this T? value, T nullValue) where T : struct
        {
            return value ?? nullValue;
        }
    }
}
