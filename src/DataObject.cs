/*
 * Fetches a named data file over HTTP and feeds it to a subclass's Parse. If the fetch fails, it
 * falls back to a saved local copy. A successful fetch is written to disk so that later failures
 * have something to read. Subclasses call Download from their constructors.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UpdateManager
{
    abstract class DataObject
    {
        protected abstract void Parse(StreamReader sr);

        protected bool Download(string filename)
        {
            // Http.Get always leaves bytes in the cache: the response on success, or an empty
            // array on failure. The next step therefore parses either real data or nothing.
            HttpResultCode result = Http.Get(filename);

            ReadDataBytes(filename);
            if (result == HttpResultCode.NETWORK_ERROR)
            {
                ReadData(filename);
            }
            else 
            {
                Http.SaveFile(filename); 
            }

            // The result is true only on a network failure, which means any parsed data came from
            // disk.
            return result == HttpResultCode.NETWORK_ERROR;
        }


        private bool ReadDataBytes(string filename)
        {

            try
            {
                using (var stream = new MemoryStream(Http.GetBytes(filename)))
                using (StreamReader sr = new StreamReader(stream))
                {
                    Parse(sr);
                }
            }
            catch(ArgumentNullException)
            {
                // MemoryStream throws ArgumentNullException when no bytes were cached, and this is
                // handled as a source with nothing to parse.
                return true;
            }
            catch
            {
                return false;
            }

            return true;
        }

        private bool ReadData(string filename)
        {
            try
            {
                using (FileStream stream = new FileStream(Http.GetFile(filename), FileMode.Open, FileAccess.Read, FileShare.Read))
                using (StreamReader sr = new StreamReader(stream))
                {
                    Parse(sr);
                }
            }
            catch (ArgumentNullException)
            {
                // Http.GetFile returns null when no path was registered, so the FileStream
                // constructor throws. A missing file is handled the same way, as an empty source
                // rather than an error.
                return true;
            }
            catch (FileNotFoundException)
            {
                return true;
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
