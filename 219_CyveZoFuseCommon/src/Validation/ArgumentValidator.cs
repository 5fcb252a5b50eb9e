/*
 * Throws a standard exception when an argument fails a check and returns quietly otherwise. Every
 * method is virtual, so a subclass can replace any check, and the short overloads forward to the
 * ones that take a message.
 */
using System;

namespace CyveZo.Fuse.Common.Validation
{
    public class ArgumentValidator
    {
        public virtual void VerifyNonNull<T>(T arg)
            where T : class
        {
            VerifyNonNull(arg, "Non null argument expected, but argument was null.");
        }

        public virtual void VerifyNonNull<T>(T arg, string message)
            where T : class
        {
            if (arg == null)
            {
                // The parameter name is always "arg", not the caller's own parameter name.
                throw new ArgumentNullException("arg", message);
            }
        }

        public virtual void VerifyParamsNonNull(params object[] arguments)
        {
            //Verify the params array wasn't null
            this.VerifyNonNull(arguments);

            //Verify the arguments weren't each null
            foreach (object argument in arguments)
            {
                // A null array throws before the loop is reached. A null element then throws the
                // same ArgumentNullException with the default message.
                this.VerifyNonNull(argument);
            }
        }

        public virtual void VerifyNotNullOrEmpty(string arg)
        {
            VerifyNotNullOrEmpty(arg, "String cannot be empty.");
        }

        public virtual void VerifyNotNullOrEmpty(string arg, string message)
        {
            // Both null and "" throw, but whitespace such as " " passes.
            if (String.IsNullOrEmpty(arg))
            {
                throw new ArgumentException(message);
            }
        }

        public virtual void ValidateArgument(ISelfValidating arg)
        {
            ValidateArgument(arg, "Invalid implementer of ISelfValidating.");
        }

        public virtual void ValidateArgument(ISelfValidating arg, string message)
        {
            VerifyNonNull(arg);

            // This is reached only for a non-null argument. A false IsValid raises
            // InvalidOperationException, not ArgumentException.
            if (!arg.IsValid)
            {
                throw new InvalidOperationException(message);
            }
        }

        public virtual void VerifySingleEarSide(EarSide side)
        {
            if(side == EarSide.NO_EARS || side == EarSide.BOTH_EARS)
            {
                throw new ArgumentException("Specify right or left Ear Side");
            }
        }      
    }
}
