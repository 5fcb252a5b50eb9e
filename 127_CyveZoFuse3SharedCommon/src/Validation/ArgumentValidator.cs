using System;
using System.IO;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.Shared.Common.Validation
{
    /// <summary>
    ///     A utility class for argument validation.  Each method will return without doing anything if the given argument(s)
    ///     satisfies the requirement dictated by the method.  If a null is given when not expected or an object is not valid
    ///     when a
    ///     ISelfValidating is expected, an appropriate exception will be thrown.
    ///     The recommended usage is calling the associated validation method right away whenever an argument is expected prior
    ///     to the argument being used. This way the caller can be the one taking the blame for messing up the validation.
    /// </summary>
    public static class ArgumentValidator
    {
        /// <summary>
        ///     Ensures the given argument is not null.
        /// </summary>
        /// <typeparam name="T">An object that must also be a reference type (class).</typeparam>
        /// <param name="arg">The object being checked.</param>
        public static void VerifyNonNull<T>(T arg) where T : class =>
            ArgumentValidator.VerifyNonNull<T>(arg, "Non null argument expected, but argument was null.");

        /// <summary>
        ///     Ensures the given argument is not null.
        /// </summary>
        /// <typeparam name="T">An object that must also be a reference type (class).</typeparam>
        /// <param name="arg">The object being checked.</param>
        /// <param name="message">The message to put in the inner exception when the given argument is a null.</param>
        public static void VerifyNonNull<T>(T arg, string message) where T : class
        {
            // The reported parameter name is always the literal "arg", whatever the caller's
            // parameter is called.
            if (arg == null)
                throw new ArgumentNullException("arg", message);
        }

        /// <summary>
        ///     Ensures none of the given argumets is null.
        /// </summary>
        /// <param name="arguments">The objects being checked.</param>
        public static void VerifyParamsNonNull(params object[] arguments)
        {
            // The array is checked first, so a null array throws ArgumentNullException. A call
            // with no arguments passes an empty array and succeeds.
            VerifyNonNull(arguments);
            // Each element goes through the generic overload with T as object, so a null element
            // throws with the default message.
            foreach (var item in arguments)
                VerifyNonNull(item);
        }

        /// <summary>
        ///     Ensures the given string is not null or is empty.
        /// </summary>
        /// <param name="arg">The string being checked.</param>
        public static void VerifyNotNullOrEmpty(string arg) =>
            ArgumentValidator.VerifyNotNullOrEmpty(arg, "String cannot be empty.");

        /// <summary>
        ///     Ensures the given string is not null or is empty.
        /// </summary>
        /// <param name="arg">The string being checked.</param>
        /// <param name="message">The message to put in the inner exception when the given string is a null or an empty string.</param>
        public static void VerifyNotNullOrEmpty(string arg, string message)
        {
            // Only null and empty throw, and both throw ArgumentException, not
            // ArgumentNullException. Whitespace-only strings pass.
            if (string.IsNullOrEmpty(arg))
                throw new ArgumentException(message);
        }

        /// <summary>
        ///     Ensures the given object is both non null and valid.
        /// </summary>
        /// <param name="arg">The object being checked.</param>
        public static void ValidateArgument(ISelfValidating arg) =>
            ArgumentValidator.ValidateArgument(arg, "Invalid implementer of ISelfValidating.");

        /// <summary>
        ///     Ensures the given object is both non null and valid.
        /// </summary>
        /// <param name="arg">The object being checked.</param>
        /// <param name="message">The message to put in the inner exception when the given object is invalid.</param>
        public static void ValidateArgument(ISelfValidating arg, string message)
        {
            // The null check runs first, so IsValid is never read on null. A null argument throws
            // ArgumentNullException with the default message, not the given one. An invalid
            // argument throws InvalidOperationException.
            VerifyNonNull(arg);
            if (!arg.IsValid)
                throw new InvalidOperationException(message);
        }

        /// <summary>
        ///     Ensures the given ear side is not both side.
        /// </summary>
        /// <param name="side">The ear side being checked.</param>
        public static void VerifySingleEarSide(EarSide side)
        {
            // Only None and Both are rejected. Any other value passes, including an integer cast
            // to EarSide that names no member.
            if (side == EarSide.None ||
                side == EarSide.Both)
                throw new ArgumentException("Specify right or left Ear Side");
        }

        /// <summary>
        ///     Ensures the given file path exists.
        /// </summary>
        /// <param name="file">The file to check.</param>
        public static void VerifyFileExists(string file)
        {
            // File.Exists returns false for null, empty or invalid paths, directories and
            // unreadable locations, so all of these throw here.
            if (!File.Exists(file))
                throw new FileNotFoundException("File not found", (string)file);
        }

        /// <summary>
        ///     Ensures the given directory exists.
        /// </summary>
        /// <param name="path">The directory to check.</param>
        public static void VerifyDirectoryExists(string path)
        {
            // Directory.Exists behaves the same way for null or invalid paths, and the message
            // does not include the path.
            if (!Directory.Exists(path))
                throw new DirectoryNotFoundException("Directory not found");
        }
    }
}
