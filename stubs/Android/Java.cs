// Stand-in for Mono.Android's Java.* bindings (Java.Lang, Java.IO, Java.Util, Java.Lang.Reflect) used by the app
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Class Class => new Class(GetType());
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
        public static implicit operator Object(string s) => new String(s);
        public static implicit operator Object(int i) => new Integer(i);
        /// <summary>
        /// A null object gives 0 here and any object that is not an Integer throws
        /// InvalidCastException.
        /// </summary>
        public static explicit operator int(Object o) => o == null ? 0 : ((Integer)o).value;
        public static explicit operator string(Object o) => o?.ToString();
    }
    internal class Integer : Object
    {
        internal readonly int value;
        public Integer(int i) { value = i; }
        public override string ToString() => value.ToString();
    }
    public class String : Object, ICharSequence
    {
        readonly string value;
        public String(string s) { value = s; }
        public override string ToString() => value;
        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
    }
    public interface ICharSequence { int Length(); char CharAt(int index); }
    public class Class : Object
    {
        readonly Type type;
        public Class(Type t) { type = t; }
        public string CanonicalName => type.FullName;
        public Reflect.Field GetDeclaredField(string name)
        {
            // No DeclaredOnly flag is set, so public fields inherited from base types are found
            // too, unlike Java's getDeclaredField, which looks only at fields the class itself
            // declares.
            var f = type.GetField(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (f == null) throw new NoSuchFieldException(name);
            return new Reflect.Field(f);
        }
    }
    public class Runnable : Object
    {
        internal readonly Action action;
        public Runnable(Action a) { action = a; }
        public static implicit operator Action(Runnable r) => r.action;
    }
    public class Throwable : System.Exception
    {
        public Throwable(string message = null) : base(message) { }
        public void PrintStackTrace() => Console.Error.WriteLine(this);
    }
    public class Exception : Throwable { public Exception(string message = null) : base(message) { } }
    public class NoSuchFieldException : Exception { public NoSuchFieldException(string m) : base(m) { } }
    public class IllegalAccessException : Exception { }
    public class IllegalArgumentException : Exception { public IllegalArgumentException(string m) : base(m) { } }
}

namespace Java.Lang.Reflect
{
    public class Field : Java.Lang.Object
    {
        readonly System.Reflection.FieldInfo field;
        internal Field(System.Reflection.FieldInfo f) { field = f; }
        public bool Accessible { get; set; }
        public void Set(object obj, object value)
        {
            if (!Accessible && !field.IsPublic) throw new IllegalAccessException();
            field.SetValue(obj, value);
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception { public IOException(string m = null) : base(m) { } }
    public class FileNotFoundException : IOException { }
    public class File : Java.Lang.Object
    {
        public string Path { get; }
        /// <summary>
        /// The path is always made absolute here, unlike java.io.File, whose getPath returns the
        /// pathname as given.
        /// </summary>
        public File(string path) { Path = System.IO.Path.GetFullPath(path); }
        public File(File dir, string name) : this(System.IO.Path.Combine(dir.Path, name)) { }
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool Mkdirs()
        {
            if (Exists()) return false;
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }
        public override string ToString() => Path;
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly CultureInfo culture;
        Locale(CultureInfo c) { culture = c; }
        public static Locale Default => new Locale(CultureInfo.CurrentCulture);
        public static Locale[] GetAvailableLocales() => CultureInfo.GetCultures(CultureTypes.SpecificCultures).Select(c => new Locale(c)).ToArray();
        /// <summary>
        /// Gives the language name in that language itself, unlike Java's getDisplayLanguage, which
        /// names it in the default locale's language.
        /// </summary>
        public string DisplayLanguage => culture.Parent.NativeName;
        public override string ToString() => culture.Name.Replace('-', '_');
    }
    public class UUID : Java.Lang.Object
    {
        readonly Guid guid;
        UUID(Guid g) { guid = g; }
        /// <summary>
        /// A malformed string throws FormatException here, where Java's UUID.fromString throws
        /// IllegalArgumentException.
        /// </summary>
        public static UUID FromString(string s) => new UUID(Guid.Parse(s));
        public override string ToString() => guid.ToString();
    }
}
