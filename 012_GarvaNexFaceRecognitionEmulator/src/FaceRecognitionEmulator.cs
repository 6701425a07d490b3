/*
 * Emulates a face-recognition backend in memory, so callers of IFaceRecognition can run without a
 * real service. Persons live in one dictionary keyed by GUID strings that CreatePerson generates;
 * the other person methods read, replace or remove those entries. Photos passed in are ignored,
 * and both photo getters decode the same embedded test JPEG whatever id they receive. SearchFace
 * always returns null, and VerifyPerson returns a random score for known ids. Every method
 * finishes synchronously and wraps its result in a completed task.
 */
using System.Reflection;
using GarvaNex.Common;
using GarvaNex.Common.Interfaces;
using SkiaSharp;

namespace GarvaNex.FaceRecognitionEmulator
{
    public class FaceRecognitionEmulator : IFaceRecognition
    {
        /// <summary>
        /// Holds only the PersonInfo for each id, with no photo, and is used without locking.
        /// </summary>
        private readonly Dictionary<string, PersonInfo> _persons = new Dictionary<string, PersonInfo>();

        public async Task<string> CreatePerson(PersonInfo person, SKImage personPhoto)
        {
            // Each call makes a fresh GUID, so adding the same PersonInfo twice creates two
            // separate ids.
            string id = Guid.NewGuid().ToString();
            
            _persons[id] = person;
            
            return await Task.FromResult(id);
        }
        
        public async Task DeleteAllPersons()
        {
            _persons.Clear();
            
            await Task.CompletedTask;
        }

        public async Task DeletePerson(string personId)
        {
            // An unknown id is ignored rather than reported.
            if (_persons.ContainsKey(personId))
            {
                _persons.Remove(personId);
            }
            
            await Task.CompletedTask;
        }
        
        public async Task<List<string>> GetAllPersonIds()
        {
            return await Task.FromResult(_persons.Keys.ToList());
        }

        public async Task<SKImage> GetDetectedPhoto(string photoId)
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarvaNex.FaceRecognitionEmulator.Resources.Test.jpg") ?? throw new FileNotFoundException("Test image not found");
            
            return await Task.FromResult(SKImage.FromEncodedData(stream));
        }
        
        public async Task<PersonInfo> GetPerson(string personId)
        {
            if (_persons.ContainsKey(personId))
            {
                return await Task.FromResult(_persons[personId]);
            }
            
            // An unknown id gives an empty PersonInfo rather than null, so callers cannot tell a
            // missing person apart by null.
            return await Task.FromResult(new PersonInfo());
        }
        
        public async Task<SKImage?> GetPersonPhoto(string personId)
        {
            using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GarvaNex.FaceRecognitionEmulator.Resources.Test.jpg") ?? throw new FileNotFoundException("Test image not found");

            return await Task.FromResult(SKImage.FromEncodedData(stream));
        }
        
        public async Task<long> GetPersonsCount()
        {
            // Counting also trims the store: with 103 persons the loop removes three keys, taken
            // one at a time as the first key in enumeration order, and the method returns 100.
            while (_persons.Count > 100)
            {
                _persons.Remove(_persons.First().Key);
            }
            
            return await Task.FromResult(_persons.Count);
        }
        
        public async Task<RecognitionEventData?> SearchFace(SKImage bestShot, string cameraName)
        {
            return await Task.FromResult<RecognitionEventData?>(null);
        }

        public async Task<bool> UpdatePerson(string personId, PersonInfo person, SKImage personPhoto)
        {
            if (_persons.ContainsKey(personId))
            {
                _persons[personId] = person;
                
                return await Task.FromResult(true);
            }
            
            return await Task.FromResult(false);
        }

        public async Task<double> VerifyPerson(string personId, RecognitionEventData recognitionEvent)
        {
            if (_persons.ContainsKey(personId))
            {
                // A known id scores somewhere in [0, 1); an unknown id scores exactly 0.0.
                return await Task.FromResult(new Random().NextDouble());
            }
            
            return await Task.FromResult(0.0);
        }
    }
}
