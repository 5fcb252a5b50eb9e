/*
 * Turns property values of dictionary, enum, list, matrix and vector types into text and back, and
 * also holds a generic string parser and a file permission attribute for special folders. Each
 * serializer has a typed FromString/ToString pair and overrides the untyped Deserialize/Serialize
 * of ValueSerializer by delegating to that pair, casting the object argument to the handled type.
 * The list, matrix and vector formats come from the Ratatosk ArrayStringSerializer, while the
 * dictionary format is built here. The permission attribute stays unrestricted until Folder or
 * Access is set.
 */
using MathNet.Numerics.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;
using CyveZo.Algorithm.Core;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku1
{
    /// <summary>
    /// Text format is "{key:value;key:value}"; for example a dictionary with "a" to 1 and "b" to 2
    /// serializes to "{a:1;b:2}".
    /// </summary>
    public class DictionarySerializer<T> : ValueSerializer, IStringSerializer<Dictionary<string, T>>
    {
        public Dictionary<string, T> FromString(string text)
        {
            // Braces become spaces that the trims remove, then entries split on ';' and each entry
            // on ':'; an entry with no colon or with several colons does not give exactly two
            // parts and is skipped below.
            var items = text.Replace('{', ' ').Replace('}', ' ').Split(';').Select((s) => s.Trim().Split(':'));
            var ret = new Dictionary<string, T>();
            foreach (var i in items)
                if (i.Length == 2)
                    ret.Add(i[0].Trim(), (T)Convert.ChangeType(i[1].Trim(), typeof(T)));
            return ret;
        }

        public string ToString(Dictionary<string, T> instance)
        {
            // Keys and values are written trimmed and unescaped, so FromString only recovers
            // entries whose text holds no ':' or ';'.
            var s = "";
            foreach (var key in instance.Keys)
                s += key.Trim() + ':' + instance[key].ToString().Trim() + ';';
            // Drops the trailing separator; an empty dictionary gives "{}", which FromString reads
            // back as an empty dictionary.
            s = s.TrimEnd(';');
            return "{" + s + "}";
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((Dictionary<string, T>)value);
        }
    }

    public class EnumSerializer<T> : ValueSerializer, IStringSerializer<T>
    {
        public T FromString(string text)
        {
            // Enum.Parse here is case-sensitive, also accepts numeric text, and throws
            // ArgumentException for an unknown name.
            return (T)Enum.Parse(typeof(T), text);
        }

        public string ToString(T instance)
        {
            return instance.ToString();
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((T)value);
        }
    }

    public class GenericConverter
    {
        /// <summary>
        /// Conversion uses the current culture, so parsing "1.5" as double depends on the decimal
        /// separator; the overload below takes an explicit provider.
        /// </summary>
        public static T Parse<T>(string sourceValue) where T : IConvertible
        {
            return (T)Convert.ChangeType(sourceValue, typeof(T));
        }

        public static T Parse<T>(string sourceValue, IFormatProvider provider) where T : IConvertible
        {
            return (T)Convert.ChangeType(sourceValue, typeof(T), provider);
        }
    }

    public class ListSerializer<T> : ValueSerializer, IStringSerializer<List<T>>
    {
        public List<T> FromString(string text)
        {
            // The untyped array parser's result is cast to T[], so the parsed array must have
            // element type exactly T.
            return ((T[])CyveZo.Ratatosk.ArrayStringSerializer.FromString(text,typeof(T))).ToList();
        }

        public string ToString(List<T> instance)
        {
            return CyveZo.Ratatosk.ArrayStringSerializer.ToString(instance.ToArray());
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((List<T>)value);
        }
    }

    public class MatrixSerializer : ValueSerializer, IStringSerializer<Matrix>
    {
        public Matrix FromString(string text)
        {
            // The parsed value passes through object before the double[,] cast, so the text must
            // describe a two-dimensional array of doubles.
            return Matrix.Create((double[,])(object)ArrayStringSerializer<double>.FromString(text));
        }

        public string ToString(Matrix instance)
        {
            return ArrayStringSerializer<double>.ToString(instance.CopyToArray());
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((Matrix)value);
        }
    }

    public class VectorSerializer : ValueSerializer, IStringSerializer<Vector>
    {
        public Vector FromString(string text)
        {
            // Vector text is parsed as a one-dimensional double array; ToString below casts the
            // vector back to double[] for writing.
            return new Vector((double[])CyveZo.Ratatosk.ArrayStringSerializer.FromString(text, typeof(double)));
        }

        public string ToString(Vector instance)
        {
            return CyveZo.Ratatosk.ArrayStringSerializer.ToString((double[])instance);
        }

        public override object Deserialize(string text)
        {
            return FromString(text);
        }

        public override string Serialize(object value)
        {
            return ToString((Vector)value);
        }
    }

	/// <summary>
	/// This class allows us to refer to special directories in permissions attributes.
	/// An instance can be either for secure-unrestricted use (the default) or specifying 
	/// a particular special folder path and access type.  Because of interactions between 
	/// Security Attributes and Attribute inheritance, we construct a file permission
	/// instance.
	/// </summary>
	[Serializable, AttributeUsage(
		AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor |
		AttributeTargets.Assembly | AttributeTargets.Struct,
		AllowMultiple = true, Inherited = false)]
	public sealed class SpecialFolderIOPermissionAttribute :
		System.Security.Permissions.CodeAccessSecurityAttribute
	{
	    /// <summary>
	    /// Holds the folder and access used only when the attribute is not unrestricted.
	    /// </summary>
	    private Environment.SpecialFolder _folder;
		private System.Security.Permissions.FileIOPermissionAccess _access;
		public SpecialFolderIOPermissionAttribute(System.Security.Permissions.SecurityAction action)
			: base(action)
		{
			// The attribute starts unrestricted; either setter below clears that.
			Unrestricted=true;
		}

		public Environment.SpecialFolder Folder
		{
			get { return _folder;}
			set
			{
				_folder=value;
				Unrestricted=false;
			}
		}
		public System.Security.Permissions.FileIOPermissionAccess Access
		{
			get { return _access;}
			set
			{
				_access=value;
				Unrestricted=false;
			}
		}
		public override System.Security.IPermission CreatePermission()
		{
			// When restricted, the permission covers the folder path resolved on the running
			// machine; if only Access was set, Folder keeps its default enum value 0, which is
			// Desktop.
			if (!this.Unrestricted)
			{
				return new System.Security.Permissions.FileIOPermission(this.Access,
					Environment.GetFolderPath(this.Folder));
            }
            return new System.Security.Permissions.FileIOPermission(System.Security.Permissions.PermissionState.Unrestricted);
        }
	}
}
