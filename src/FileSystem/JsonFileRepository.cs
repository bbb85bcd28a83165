/*
 * Reads the whole JSON file named at construction and deserializes it with Json.NET, either as a
 * typed list or as a dynamic object. The file is read again on every call.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

namespace Infrastructure.Core.FileSystem
{
    public class JsonFileRepository
    {
        private readonly string fileName;

        public JsonFileRepository(string fileName)
        {
            this.fileName = fileName;
        }

        public IList<T> GetAll<T>()
        {
            using (StreamReader sr = new StreamReader(fileName))
            {
                var content = sr.ReadToEnd();

                return JsonConvert.DeserializeObject<IList<T>>(content);
            }
        }

        /// <summary>
        /// Any exception, such as a missing file or invalid JSON, becomes an empty list.
        /// </summary>
        public IList<T> TryGetAll<T>()
        {
            try
            {
                return GetAll<T>();
            }
            catch (Exception)
            {
                return new List<T>();
            }
        }

        public dynamic Get()
        {
            using (StreamReader sr = new StreamReader(fileName))

            {
                var content = sr.ReadToEnd();
                return JsonConvert.DeserializeObject<dynamic>(content);
            }
        }
    }
}
