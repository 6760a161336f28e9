/*
 * Keeps local, resized JPEG copies of remote images so that pages can load them from disk rather
 * than over the network. A map from each image URI to a generated file name lives in an isolated
 * storage folder and is saved as a file in that same folder. GetImage serves a cached copy, or
 * returns a network-backed bitmap and queues the URI. QueueImageForCaching adds work items, and
 * ProcessQueue starts downloads through JsonHttpClient up to a fixed number at once. Each download
 * callback re-encodes the image on the UI dispatcher, records it in the map, saves the map, frees
 * its slot and pumps the queue again. All state is static and guarded by CacheMutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using XBMCJsonRpcAsync.Communication;
using XBMCRemote7.Utilities;

namespace XBMCRemote7.Performance.Cache
{
    /// <summary>
    /// Every member is static, so all pages share one map, one queue and one request counter.
    /// </summary>
    public class ImageCacheManager
    {
        /// <summary>
        /// The map file sits inside the cache folder, so ClearCache's deletion of every file in the
        /// folder removes it too, until SaveCacheToDisk writes it again.
        /// </summary>
        private const string ImageCacheFileName = "ImageCache.dat";
        private const string ImageCacheFolderPath = "/ImageCache/";
        /// <summary>
        /// This is the same folder without the trailing slash and is used for the DirectoryExists
        /// and CreateDirectory checks; the slash form is the prefix for file paths.
        /// </summary>
        private const string ImageCacheFolderName = "/ImageCache";
        /// <summary>
        /// Caps the downloads in flight. With 10 URIs queued, ProcessQueue starts 4, and each
        /// callback that completes starts the next.
        /// </summary>
        private const int MaximumHttpRequests = 4;

        /// <summary>
        /// Guards _imageCache, _currentHttpRequests and _saveRequired. Monitor locks are
        /// re-entrant, so SaveCacheToDisk may be called by code that already holds this lock.
        /// </summary>
        private static readonly object CacheMutex = new object();
        /// <summary>
        /// Maps a remote image URI to the generated file name of its JPEG copy under
        /// ImageCacheFolderPath. RestoreCacheFromDisk replaces the whole dictionary.
        /// </summary>
        private static Dictionary<Uri, string> _imageCache = new Dictionary<Uri, string>();
        /// <summary>
        /// Pending work items, looked up by URI; its depth changes are forwarded to
        /// QueueDepthChangedEvent.
        /// </summary>
        private static readonly ImageCacheQueue CacheQueue = new ImageCacheQueue();

        //Number of HTTP requests currently in progress
        private static int _currentHttpRequests = 0;

        //Event fired any time the queue depth changes
        public static event ImageCacheQueue.QueueDepthChanged QueueDepthChangedEvent;

        /// <summary>
        /// Set by every finished download callback. SaveCacheTimerTick writes the map only while
        /// this is set, then clears it.
        /// </summary>
        private static bool _saveRequired;

        //If the cache is a candidate for saving it will save it
        private static void SaveCacheTimerTick(object state)
        {
            lock(CacheMutex)
            {
                if(_saveRequired)
                {
                    SaveCacheToDisk();
                }
                _saveRequired = false;
            }
        }

        /// <summary>
        /// Runs once, before any member is first used. It makes sure the folder exists before any
        /// file under it is read or written, then loads the saved map.
        /// </summary>
        static ImageCacheManager()
        {
            using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!userStore.DirectoryExists(ImageCacheFolderName))
                {
                    userStore.CreateDirectory(ImageCacheFolderName);
                }
            }
            RestoreCacheFromDisk();
            CacheQueue.QueueDepthChangedEvent += CacheQueueQueueDepthChangedEvent;

        }

        /// <summary>
        /// Re-raises the queue's depth synchronously on whichever thread raised the queue's event,
        /// so subscribers that touch the UI must marshal the call themselves.
        /// </summary>
        private static void CacheQueueQueueDepthChangedEvent(int queueDepth)
        {
            if (QueueDepthChangedEvent != null)
            {
                QueueDepthChangedEvent(queueDepth);
            }
        }

        private static void RestoreCacheFromDisk()
        {
            lock (CacheMutex)
            {
                try
                {
                    _imageCache = PersistentDataStorage.LoadFile<Dictionary<Uri, string>>(ImageCacheFolderPath + ImageCacheFileName);
                }
                catch(FileNotFoundException)
                {

                }
                
            }
        }
        /// <summary>
        /// Writes the whole map on every call, so its cost grows with the number of cached images.
        /// </summary>
        private static void SaveCacheToDisk()
        {
            lock (CacheMutex)
            {
                PersistentDataStorage.SaveFile(_imageCache, ImageCacheFolderPath + ImageCacheFileName);
            }
        }
        
        /// <summary>
        /// The work runs on a thread-pool thread, and the callback, if one is given, is invoked on
        /// that same thread rather than on the UI thread.
        /// </summary>
        public static void ClearCache(CacheCleared cacheClearedCallback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                lock (CacheMutex)
                {
                    _imageCache.Clear();
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // GetFileNames takes a relative pattern and returns bare names, so each
                        // name gets the folder prefix for deletion; the map file is deleted along
                        // with the images.
                        foreach (var file in store.GetFileNames(ImageCacheFolderPath.TrimStart('/') + "*"))
                        {
                            store.DeleteFile(ImageCacheFolderPath + file);
                        }
                    }
                }
                // Called after the lock is released; it writes the now-empty map back, which
                // recreates the map file.
                SaveCacheToDisk();
                if (cacheClearedCallback != null) cacheClearedCallback();
            });
        }

        public static int GetCountOfCachedImage()
        {
            int count = 0;
            lock (CacheMutex)
            {
                count = _imageCache.Count;
            }
            return count;
        }
        /// <summary>
        /// Returns at once in both cases. A cached entry is decoded from its local file. Otherwise
        /// the bitmap loads from the network URI and the URI is queued, so a later call finds it
        /// cached. The desired size only affects the cached copy.
        /// </summary>
        public static BitmapImage GetImage(Uri imageUri, int desiredWidth, int desiredHeight)
        {
            bool inCache = false;
            string fileName = "";
            lock (CacheMutex)
            {
                if (_imageCache.ContainsKey(imageUri))
                {
                    inCache = true;
                    fileName = _imageCache[imageUri];
                }
            }
            // The file is read outside the lock, because only the map lookup needs CacheMutex.
            if (inCache)
            {
                var bitmapImage = new BitmapImage();
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (var fs = new IsolatedStorageFileStream(ImageCacheFolderPath + fileName, FileMode.Open, store))
                    {
                        bitmapImage.SetSource(fs);
                    }
                }
                return bitmapImage;
            }
            {
                var bitmapImage = new BitmapImage(imageUri);
                QueueImageForCaching(imageUri, desiredWidth, desiredHeight, false);
                return bitmapImage;
            }
            
        }

        //Queue an image up for caching
        public static bool QueueImageForCaching(Uri imageUri, int desiredWidth, int desiredHeight, bool forceCache = false)
        {
            // Returns true when the URI needed caching, even if it was already queued and no new
            // work item was added.
            var cacheItem = false;
            
            lock(CacheMutex)
            {
                //If it's not in the cache, put it there
                if (!_imageCache.ContainsKey(imageUri))
                {
                    cacheItem = true;
                }
                else if (forceCache)
                {
                    // forceCache drops the existing entry so that the image is downloaded and
                    // re-encoded again, for example at a different size. Until that finishes,
                    // GetImage falls back to the network.
                    cacheItem = true;
                    if (_imageCache.ContainsKey(imageUri))
                    {
                        _imageCache.Remove(imageUri);
                    }
                }

                if (cacheItem)
                {
                    //If it's not in the cache, queue the item up so it will be cached at some point
                    if (!CacheQueue.IsWorkItemQueued(imageUri))
                    {
                        var workItem = new ImageCacheWorkItem(imageUri, desiredWidth, desiredHeight);
                        CacheQueue.AddQueueItem(workItem);
                    }
                }
            }
            // Pumped after the lock is released. If ProcessQueue cannot get the lock, it starts
            // nothing, and a later call or download callback picks the item up.
            ProcessQueue();
            return cacheItem;
        }
        /// <summary>
        /// Gives up after waiting 10 ms for the lock rather than blocking; every download callback
        /// calls this again, so queued items are still reached.
        /// </summary>
        private static void ProcessQueue()
        {
            if (Monitor.TryEnter(CacheMutex, 10))
            {
                try
                {
                    //First, are we already downloading as many as we're allowed? If so, return.
                    if (_currentHttpRequests < MaximumHttpRequests)
                    {
                        //Second, get as many work items as we can from the queue and process them until we're downloading as many as possible
                        var workItem = CacheQueue.NextQueueItemOrNull();
                        // Example: with 2 requests in flight and 5 items queued, two items are
                        // started, the counter reaches 4, no further item is taken, and the loop
                        // ends.
                        while (workItem != null && _currentHttpRequests < MaximumHttpRequests)
                        {
                            ProcessWorkItem(workItem);
                            if (_currentHttpRequests < MaximumHttpRequests)
                            {
                                workItem = CacheQueue.NextQueueItemOrNull();
                            }
                        }
                    }
                }
                finally
                {
                    Monitor.Exit(CacheMutex);
                }
            }
        }
        private static void ProcessWorkItem(ImageCacheWorkItem workItem)
        {
            // Incremented under the lock that ProcessQueue holds; the matching decrement is in the
            // callback's finally block.
            _currentHttpRequests++;
            // The work item is passed as the user state, so the callback knows which URI and size
            // it is answering.
            JsonHttpClient.Get(workItem.ImageUri,ProcessWorkItemCallback, "", "", workItem, false, true);
        }
        /// <summary>
        /// Any status other than 200 caches nothing, but the finally block still removes the queue
        /// entry and frees the request slot.
        /// </summary>
        private static void ProcessWorkItemCallback(int httpStatusCode, string responseBody, object userState, byte[] responseBytes)
        {
            ImageCacheWorkItem workItem = userState as ImageCacheWorkItem;
            try
            {
                if (httpStatusCode == 200)
                {
                    // A fresh GUID gives each cached copy a unique file name that does not depend
                    // on the URI text.
                    var guidForImageFileName = Guid.NewGuid().ToString();
                    //Get the writeablebitmap from the response bytes using the bitmap image
                    var memoryStream = new MemoryStream(responseBytes);

                    //Write this writeable bitmap to disk
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                                                                  {
                                                                      // BitmapImage and WriteableBitmap must be used on
                                                                      // the UI thread, so the write is dispatched. The
                                                                      // outer finally runs before this code does, so the
                                                                      // slot is freed as soon as the bytes arrive.
                                                                      try
                                                                      {
                                                                          var bitmapImage = new BitmapImage();
                                                                          bitmapImage.SetSource(memoryStream);
                                                                          var image = new WriteableBitmap(bitmapImage);

                                                                          using (
                                                                              var store =
                                                                                  IsolatedStorageFile.
                                                                                      GetUserStoreForApplication())
                                                                          {
                                                                              using (
                                                                                  var fs =
                                                                                      new IsolatedStorageFileStream(
                                                                                          ImageCacheFolderPath +
                                                                                          guidForImageFileName,
                                                                                          FileMode.Create, store))
                                                                              {
                                                                                  // Scales the decoded image to the work item's width
                                                                                  // and height and encodes it as JPEG at quality 90.
                                                                                  image.SaveJpeg(fs, workItem.DesiredWidth,workItem.DesiredHeight, 0, 90);
                                                                              }
                                                                          }

                                                                          //Add this file to the lookup table once it is written
                                                                          lock (CacheMutex)
                                                                          {
                                                                              //Add to the cache lookup table
                                                                              _imageCache.Add(workItem.ImageUri, guidForImageFileName);
                                                                          }
                                                                          //Save cache back to disk
                                                                          SaveCacheToDisk();
                                                                      }
                                                                      catch (Exception)
                                                                      {
                                                                          
                                                                      }
                                                                      finally
                                                                      {
                                                                          // The stream is disposed only after decoding,
                                                                          // because the dispatched lambda captured it.
                                                                          memoryStream.Dispose();
                                                                      }
                                                                  });
                }
            }
            catch (Exception)
            {
                //Dispose of all variables since we swallowed this exception make sure we clean up eerything
                //for the next request
            }
            finally
            {
                // Runs whatever the status and even if an exception was thrown, so a failed
                // download never keeps its slot or its queue entry.
                CacheQueue.RemoveQueueItem(workItem.ImageUri);
                lock (CacheMutex)
                {
                    _currentHttpRequests--;
                    // Marks the map as changed so that SaveCacheTimerTick will write it.
                    _saveRequired = true;
                }

                // Starts the next queued download now that a slot is free.
                ProcessQueue();
            }
        }

        //Delegates
        public delegate void CacheCleared();
    }
}
