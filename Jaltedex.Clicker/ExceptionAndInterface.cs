/*
 * Defines the error raised for failing device calls and the operations a scanner exposes.
 */
using System;
using System.Linq;

namespace Jaltedex.Clicker
{
    public class ClickerException : Exception
    {
        public ClickerException(string method, int result, object[] args)
        {
            Method = method;
            Result = result;
            Args = args;
        }

        public ClickerException(string method, Exception exception, object[] args)
            : base(null, exception)
        {
            Method = method;
            Args = args;
        }

        public string Method { get; private set; }
        public object[] Args { get; private set; }
        /// <summary>
        /// Null only when built from an inner exception; Message uses that to choose between
        /// printing the inner exception's message and the numeric result.
        /// </summary>
        public int? Result { get; private set; }

        public override string Message
        {
            get
            {
                // Example: SetParam called with 5, a one-byte buffer and 1, returning -3, gives
                // Error executing method SetParam with arguments 5, System.Byte[], 1. Result: -3.
                string parameters = Args.Length > 0 ? " with arguments " + string.Join(", ", Args.Select(Convert.ToString)) : string.Empty;
                if (Result == null)
                    return string.Format("Error executing method {0}{1}. Exception: {2}", Method, parameters, InnerException.Message);
                return string.Format("Error executing method {0}{1}. Result: {2}", Method, parameters, Result);
            }
        }
    }

    public interface IClicker
    {
        bool Open();
        void Close();

        Barcodes ReadBarcodes();
        void Empty();

        void SetDateTime(DateTime dateTime);

        byte GetParameter(int parameter);
        void SetParameter(int parameter, byte value);
    }
}
