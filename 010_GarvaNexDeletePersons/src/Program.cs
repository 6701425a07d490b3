/*
 * Console tool that loads the face recognition assembly named in configuration and creates its
 * first type that implements IFaceRecognition. After the user confirms, it deletes all persons
 * through that instance. Errors are logged, and the program waits for input before exiting.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Linq;
using GarvaNex.Common.Interfaces;
using GarvaNex.Common.Models;
using GarvaNex.Common.Services;

namespace GarvaNex.DeletePersons
{
    /// <summary>
    /// The main program class.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly Logger _logger = new Logger("DeletePersons");

        /// <summary>
        /// Main.
        /// </summary>
        public static async Task Main()
        {
            try
            {
                var recognitionAssembly = Configuration.GetValue("FaceRecognition", "Replicator");
                //load assemblies
                var assembly = AssembliesService.LoadAssembly(recognitionAssembly);
                if (assembly == null)
                {
                    _logger.Write(LogType.Error, "Failed to load assembly", null, true);
                    // Returning here skips the closing prompt at the end of Main.
                    return;
                }
                // First throws if no type implements the interface, and CreateInstance throws
                // without a usable parameterless constructor; both go to the general handler
                // below.
                if (Activator.CreateInstance(assembly.GetTypes().First(t => t.GetInterfaces().Contains(typeof(IFaceRecognition)))) is IFaceRecognition recognition)
                {
                    Console.WriteLine($"Press any key to delete all persons from {recognitionAssembly}...");
                    // Deletion starts only after ReadLine returns a line.
                    Console.ReadLine();
                    _logger.Write(LogType.Debug, "Deleting all persons...", null, true);
                    // Awaited so the completion log and message appear only after deletion
                    // finishes, and its exceptions reach the handlers below.
                    await recognition.DeleteAllPersons();
                    _logger.Write(LogType.Debug, "All persons deleted", null, true);
                    Console.WriteLine("Persons deleted");
                }
                else
                    _logger.Write(LogType.Error, "Failed to create face recognition instance.", null, true);
            }
            catch (FileNotFoundException ex)
            {
                // Only logged, with nothing written to the console.
                _logger.Write(LogType.Error, "Assembly not found", ex, true);
            }
            catch (Exception ex)
            {
                _logger.Write(LogType.Error, ex.Message, ex, true);
                Console.WriteLine(ex.Message);
            }
            // Reached after success or after either handler.
            Console.WriteLine("Press any key to exit...");
            Console.ReadLine();
        }
    }
}
