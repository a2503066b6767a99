using System;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace BraleNia
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Updating VeldaVo Directory Lock application..95%");
            // Both paths are built from the working directory, not from where this helper's own
            // exe lives, so it must be started from the program's folder.
            String DLlocation = Directory.GetCurrentDirectory();

            // Application and Update location
            String UpdatefileLocation = DLlocation + "\\VeldaVo Directory Lockx.exe";
            String ApplicationfileLocation = DLlocation + "\\VeldaVo Directory Lock.exe";

            // The update is copied over the old file, so the old file stays when the update is
            // missing or can't be read. If either step throws, the rest of the block is skipped.
            try{
                // Copy updated file over current file
                File.Copy(UpdatefileLocation, ApplicationfileLocation, true);

                // Delete updated file
                File.Delete(UpdatefileLocation);
            }
            catch {
                Console.WriteLine("Error(s) occured. Please try again. Sorry for the inconvinience caused.");
                Console.ReadKey();
            }

            Console.WriteLine("Updating VeldaVo Directory Lock application..100%");

            // Start Directory Lock
            try{
                Process.Start(ApplicationfileLocation);
            }catch{
                Console.WriteLine("Error(s) occured. Could not open updated application file.");
                Console.ReadKey();
            }
            
    }
}
}
