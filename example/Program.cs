/*
 * The start: opens the clicker, reads its barcodes, closes it and writes the upload to standard
 * output; given the path of a reply XML file, it then reads that reply and prints its errors,
 * required actions and messages.
 */
using System;
using System.IO;
using Jaltedex.Clicker;
using Jaltedex.Communication;

namespace Jaltedex.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            IClicker clicker = new ClickerDevice();
            if (!clicker.Open())
            {
                Console.Error.WriteLine("No clicker answers.");
                return 1;
            }
            Barcodes barcodes = clicker.ReadBarcodes();
            clicker.Close();

            var upload = new PostDataBlob { BarCodes = new BarcodesData(barcodes.Serialize(), barcodes.Count) };
            upload.ActionResults.Add(new ActionResult { Action = ClientActionType.GetBarcodes, Status = ActionStatus.Success });
            upload.WriteTo(Console.OpenStandardOutput());
            Console.WriteLine();
            if (args.Length == 0)
            {
                return 0;
            }

            ResponseDataBlob reply;
            using (var input = File.OpenRead(args[0]))
            {
                reply = ResponseDataBlob.ReadFrom(input);
            }
            foreach (var error in reply.Errors)
            {
                Console.WriteLine("Error {0}: {1}", error.Type, error.Message);
            }
            foreach (var action in reply.RequiredActions)
            {
                Console.WriteLine("Required action {0}: {1} points", action.Action, action.Points);
            }
            foreach (var message in reply.Messages)
            {
                Console.WriteLine("Message: {0}", message);
            }
            return 0;
        }
    }
}
