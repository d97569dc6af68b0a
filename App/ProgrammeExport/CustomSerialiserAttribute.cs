using System;
using System.Reflection;

namespace ProgrammeExport
{
    /// <summary>
    /// Allows the implementing field to be (de)serialised by a different string <see cref="FieldInfo"/> extension.
    /// </summary>
    public abstract class CustomSerialiserAttribute : Attribute
    {
        /// <summary>
        /// Turns a field value to and from text in place of the default conversion.
        /// </summary>
        public abstract string ToString(object value, FieldInfo field);
        public abstract object FromString(string valueString, FieldInfo field);
    }
}
