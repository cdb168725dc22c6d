/*
 * Gets the download metadata for a course video. It makes a new native key pair, sends its public
 * key and the ids to the API, then decrypts the server's key, IV and encrypted metadata natively
 * into JSON that becomes a DownloadMetadata. Helper methods move a preferred base URL to the front
 * of the list and take ids or names out of metadata path strings. pKey is kept between calls and
 * freed at the start of the next one.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading.Tasks;
using LantaVia.ApiService.NetworkModels;
using LantaVia.ApiService.NetworkServices;

namespace LantaVia.DownloadingSytem
{
    public  class ChunkBasedMetadataDecryptor
    {
        CourseApiService apiService;
        public ChunkBasedMetadataDecryptor(CourseApiService apiService) {
            this.apiService = apiService;
            pKey = IntPtr.Zero;
        }
        /// <summary>
        /// Native key handle, where zero means no key is held.
        /// </summary>
        IntPtr pKey;

        public async Task<DownloadMetadata> GenerateMetadata(string courseId,string courseItemId,string videoId, string biasUrl)
        {

            try
            {
                
                    // A new key pair is made on every call, and the previous one is freed first.
                    if (pKey != IntPtr.Zero)
                        LantaVia.DownloadingSystem.NativeOpenSsl.FreeKey(pKey);
                    pKey = LantaVia.DownloadingSystem.NativeOpenSsl.GenerateKey();
                    var publicKey = LantaVia.DownloadingSystem.NativeOpenSsl.GetPublicKey(pKey);
                    GenerateVideoMetadataRequest request = new()
                    {
                        P = publicKey,
                        Course_id = courseId,
                        Video_id = videoId,
                        Course_item_id = courseItemId
                    };
                    // Awaited outside the inner try, so API errors reach the outer catch and are
                    // rethrown.
                    var response = await apiService.GenerateDownloadMetadata(request);
                try
                {
                    // If any field is missing, the method returns null.
                    if (response.Data != null && response.Data.Iv != null && response.Data.Spk != null && response.Data.Metadata != null)
                    {
                        // Decrypts with the private key, the server key, the IV and the metadata;
                        // it returns a pointer to an ANSI string, or zero when decryption fails.
                        var ptr = LantaVia.DownloadingSystem.NativeOpenSsl.GetVideoMetadata(pKey, response.Data.Spk, response.Data.Iv, response.Data.Metadata);
                        if (ptr != IntPtr.Zero)
                        {
                            string? str = Marshal.PtrToStringAnsi(ptr);
                            if (str != null)
                            {
                                Metadata? metadata = JsonSerializer.Deserialize<LantaVia.ApiService.NetworkModels.Metadata>(str);
                                if (metadata != null && metadata.MetadataValue != null)
                                {
                                // The main base URL comes first, then the alternates, and the list
                                // is then reordered. Zip pairs each chunk name with its hash and
                                // stops at the shorter list.
                                return new DownloadMetadata()
                                {
                                    metadata = metadata.MetadataValue,
                                    burl = GenerateBiasedUrls([ metadata.Burl, .. metadata.alternatteBurls], biasUrl),
                                    hds = metadata.Hds,
                                    rawVideoId = getRawVideoId(metadata.MetadataValue.First()),
                                    dataHashPair = metadata.MetadataValue.Zip(metadata.encyptedChunkHashes, (meta, hash) => new HashNamePair { hash = hash, name = meta }).ToArray()
                                };
                                }
                            }
                            Console.WriteLine($"Decrypted: {str}");
                        }
                        Console.WriteLine(ptr);
                    }
                }
                catch (Exception ex) {

                    System.Console.WriteLine(ex.ToString());
                }

                // Returned after a missing field, a failed decrypt, null JSON or a parse
                // exception.
                return null;

            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Swaps the last entry whose text before its first "/" occurs in the bias to the front,
        /// changing the array in place. For example, ["a.host/x","b.host/y"] with the bias
        /// "b.host/z" becomes ["b.host/y","a.host/x"].
        /// </summary>
        public string[] GenerateBiasedUrls(string[] normalUrlList,string urlBias)
        {
            var selectedIndex = -1;
            for (int i = 0; i < normalUrlList.Length; i++) { 
            if(urlBias.Contains(normalUrlList[i].Split("/").First()))
                {
                    selectedIndex = i;
                }
            }
            if (selectedIndex > -1) {

                var item = normalUrlList[selectedIndex];
                normalUrlList[selectedIndex] = normalUrlList[0];
                normalUrlList[0] = item;
            }
            return normalUrlList;
        }

        public string getRawVideoId(string md)
        {
            // Strips the brackets and quotes, splits on commas, takes the part after the last "|"
            // and then its first path segment, and returns the first result. For example,
            // "['k|vid1/s0','k|vid1/s1']" gives "vid1", and empty input throws.
            return md.Trim(new char[] { '[', ']' }).Replace("'", "").Split(",", StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('|').Last().Split('/', StringSplitOptions.RemoveEmptyEntries).First()).ToArray().First();
        }

        public string[] processMd(string[] md)
        {
            // Keeps only the last path segment of each entry, so "a/b/c.ts" becomes "c.ts".
            return md.Select(e => e.Split("/", StringSplitOptions.RemoveEmptyEntries).Last()).ToArray();
        }
    }
}
