/*
 * Wraps each secure-messaging call on SecureMessageProxy twice: once as a blocking method and once
 * as a callback variant. The callback variant queues the blocking call on a thread-pool thread and
 * hands an OceanAsyncResult to the callback on that same thread. Each blocking method builds a
 * fresh proxy, passes any exception to ExceptionHandler, and then returns a default value: null,
 * false or Guid.Empty. The thumbnail upload and fetch share an on-disk cache file named after the
 * attachment id plus an extension. The group, SMS and read-state methods at the end go through the
 * shared Run helper instead of having their own blocking twins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MineVik.Data.Core.Ocean;
using MineVik.Data.Ocean;
using MineVik.DataModel.SecureMessage;
using MineVik.Utility;
using MineVik.Utility.IO;

namespace MineVik.Data.SecureMessage
{ 
    /// <summary>
    /// Every member is static and there are no fields, so the class holds no state between calls.
    /// The only shared resource is the thumbnail directory supplied through the caller's
    /// OceanFileCache.
    /// </summary>
    public class DataFactory
    {
        /// <summary>
        /// Returns at once after queuing GetSecureMessageRules on the thread pool. The callback
        /// runs on the pool thread, not on the calling thread.
        /// </summary>
        public static void GetSecureMessageBusinessRulesAsync(OceanBase ocean, OceanAsyncCallback<SecureMessageRules> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<SecureMessageRules> result = null;
                try
                {
                    result = new OceanAsyncResult<SecureMessageRules>(GetSecureMessageRules(ocean));
                }
                finally
                {
                   // The finally block fires the callback even when building the result throws, in
                   // which case result is still null. A null callback is simply skipped.
                   if (callback != null )
                       callback(result);
                }

            });


        }   

         /// <summary>
         /// Returns null after any exception from constructing the proxy or calling it. The
         /// exception goes to ExceptionHandler rather than up to the caller.
         /// </summary>
         public static SecureMessageRules GetSecureMessageRules(OceanBase ocean)
        {
            SecureMessageRules result = null;
            try
            {
                // A new proxy is created on every call; nothing in this class keeps one between
                // requests.
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.GetSecureMessageRules();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }


           /// <summary>
           /// Same shape as the rules fetch. The wrapped bool is false both when the proxy returns
           /// false and when the call threw, because PostSecureMessageRead swallows exceptions. The
           /// overload further down that takes a ReadUnreadDto is picked by argument type.
           /// </summary>
           public static void PostSecureMessageReadAsync(OceanBase ocean, string[] secureMessageIds, OceanAsyncCallback<bool> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<bool> result = null;
                try
                {
                    result = new OceanAsyncResult<bool>(PostSecureMessageRead(ocean, secureMessageIds));
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });
        }

           public static bool PostSecureMessageRead(OceanBase ocean, string[] secureMessageIds)
        {
            // Starts false so that false is what an exception leaves behind.
            bool result = false;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.PostSecureMessageRead(secureMessageIds);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }













          /// <summary>
          /// Every filter and paging value is nullable and passed through unchanged, so how an
          /// unset value is treated is up to the proxy.
          /// </summary>
          public static void GetSecureMessagesAsync(OceanBase ocean, string entityTypeCode, string entityId, DateTime? sinceDateTime, DateTime? beforeDateTime, bool? unreadOnly, int? page, int? pageSize,OceanAsyncCallback<List<MineVik.DataModel.SecureMessage.SecureMessage>> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<List<MineVik.DataModel.SecureMessage.SecureMessage>> result = null;
                try
                {
                    result = new OceanAsyncResult<List<MineVik.DataModel.SecureMessage.SecureMessage>>(GetSecureMessages(ocean, entityTypeCode, entityId, sinceDateTime, beforeDateTime, unreadOnly, page, pageSize));
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });
        }

          public static List<MineVik.DataModel.SecureMessage.SecureMessage> GetSecureMessages(OceanBase ocean, string entityTypeCode, string entityId, DateTime? sinceDateTime, DateTime? beforeDateTime, bool? unreadOnly, int? page, int? pageSize)
        {
            // Stays null, not an empty list, when the proxy throws, so callers must check for null
            // before enumerating.
            List<MineVik.DataModel.SecureMessage.SecureMessage> result = null;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.GetSecureMessages(entityTypeCode, entityId, sinceDateTime, beforeDateTime, unreadOnly, page, pageSize);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }




          /// <summary>
          /// The Guid callback receives Guid.Empty when the post fails, because PostSecureMessage
          /// catches the exception. A second overload below shares this name but takes a
          /// SecureMessageResult callback, and the callback's type picks which one runs.
          /// </summary>
          public static void PostSecureMessageAsync(OceanBase ocean, SecureMessagePost secureMessage, OceanAsyncCallback<Guid> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<Guid> result = null;
                try
                {
                    result = new OceanAsyncResult<Guid>(PostSecureMessage(ocean, secureMessage));
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });
        }

          public static Guid PostSecureMessage(OceanBase ocean, SecureMessagePost secureMessage)
        {
            // Guid.Empty serves as the no-id value: it is the starting value and is kept if the
            // proxy throws.
            Guid result = Guid.Empty;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.PostSecureMessage(secureMessage);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }





          /// <summary>
          /// Queues the attachment post; the callback gets the proxy's string, or a null string
          /// when PostSecureMessageAttachment caught an exception.
          /// </summary>
          public static void PostSecureMessageAttachmentAsync(OceanBase ocean, string secureMessageId, SecureMessageAttachmentPost attachment, OceanAsyncCallback<string> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<string> result = null;
                try
                {
                    result = new OceanAsyncResult<string>(PostSecureMessageAttachment(ocean, secureMessageId, attachment));
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });
        }

          public static string PostSecureMessageAttachment(OceanBase ocean, string secureMessageId, SecureMessageAttachmentPost attachment)
        {
            // Null is returned unchanged when construction or the call throws.
            string result = null;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.PostSecureMessageAttachment(secureMessageId, attachment);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }



          /// <summary>
          /// Unlike the earlier async methods, this one also catches inside the work item. That is
          /// because the Guid.Parse calls on the two ids run here and throw FormatException on a
          /// malformed id; the callback then gets a null result even though the upload has already
          /// run.
          /// </summary>
          public static void PostSecureMessageAttachmentResourceAsync(OceanBase ocean, string secureMessageId, string secureMessageAttachmentId, byte[] resource, OceanAsyncCallback<AttachmentUploadResult> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<AttachmentUploadResult> result = null;
                try
                {
                    // The upload runs before the ids are parsed. A false success still produces a
                    // result object, with Result set to false.
                    var success = PostSecureMessageAttachmentResource(ocean, secureMessageId, secureMessageAttachmentId, resource);
                    result = new OceanAsyncResult<AttachmentUploadResult>(
                        new AttachmentUploadResult() { MessageId = Guid.Parse(secureMessageId), AttachmentId = Guid.Parse(secureMessageAttachmentId), Result = success });
                } 
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });        

        }

          public static bool PostSecureMessageAttachmentResource(OceanBase ocean, string secureMessageId, string secureMessageAttachmentId, byte[] resource)
        {
            // False covers both a false reply from the proxy and an exception.
            bool result = false;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.PostSecureMessageAttachmentResource(secureMessageId, secureMessageAttachmentId, resource);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }



          /// <summary>
          /// Packs the thumbnail and the full image into one body and uploads it. On success it
          /// writes the thumbnail into the same cache file that
          /// GetSecureMessageThumbnailAttachmentAsync reads, so the sender's own thumbnail is
          /// served without a download.
          /// </summary>
          public static void PostSecureMessageThumbAndImageAttachmentResourceAsync(OceanBase ocean, OceanFileCache cache, string file_ext, string secureMessageId, string secureMessageAttachmentId, byte[] thumbnail_data, byte[] image_data, OceanAsyncCallback<AttachmentUploadResult> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<AttachmentUploadResult> result = null;
                try
                {
                    // Layout: a 2-byte thumbnail length (as UInt16), the thumbnail bytes, a 4-byte
                    // image length (as UInt32), then the image bytes. Each length is in the byte
                    // order BitConverter uses on the running platform. For example, a 3-byte
                    // thumbnail and a 5-byte image give a blob of 2 + 3 + 4 + 5 = 14 bytes.
                    byte[] thumb_and_image_data = null;
                    //we need to concat the two arrays together
                    byte[] thumb_length = BitConverter.GetBytes((UInt16)thumbnail_data.Length);
                    // The image length gets four bytes, so the image may be far larger than the
                    // two-byte thumbnail length field allows.
                    byte[] image_length = BitConverter.GetBytes((UInt32)image_data.Length);
                    // The concatenation order must match the layout the receiving side reads;
                    // swapping any two parts would shift every offset after them.
                    thumb_and_image_data = thumb_length.Concat(thumbnail_data).Concat(image_length).Concat(image_data).ToArray();
                    
                    // The packed blob is sent as a single body, so the thumbnail and the image
                    // succeed or fail together.
                    var success = PostSecureMessageThumbAndImageAttachmentResource(ocean, secureMessageId, secureMessageAttachmentId, thumb_and_image_data);

                    //if upload was successful - then cache the thumbnail
                    if (success)
                    {
                        // Guid.Parse followed by ToString turns the id into its lowercase
                        // hyphenated form. The file name therefore matches the one the thumbnail
                        // fetch builds from the same id, whatever casing or brace style the caller
                        // used.
                        string cache_filename = Guid.Parse(secureMessageAttachmentId).ToString() + file_ext;
                        var path = Path.Combine(cache.GetSecureMessagesCacheDir, cache_filename);
                        // An existing cache file is left untouched, and a null or empty thumbnail
                        // is never written.
                        if (!File.Exists(path) && thumbnail_data != null && thumbnail_data.Length > 0)
                        {
                            MineVik.Utility.Debug.WriteLine("Writing Thumbnail to cache: {0}", cache_filename);
                            File.WriteAllBytes(path, thumbnail_data);
                        }
                    }

                    // Result carries the upload outcome even when the cache write was skipped.
                    result = new OceanAsyncResult<AttachmentUploadResult>(
                        new AttachmentUploadResult() { MessageId = Guid.Parse(secureMessageId), AttachmentId = Guid.Parse(secureMessageAttachmentId), Result = success });
                } 
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });

        }

          /// <summary>
          /// Sends the already packed blob as it is; this method adds no framing of its own.
          /// </summary>
          public static bool PostSecureMessageThumbAndImageAttachmentResource(OceanBase ocean, string secureMessageId, string secureMessageAttachmentId, byte[] image_blob)
        {
            bool result = false;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.PostSecureMessageThumbAndImageAttachmentResource(secureMessageId, secureMessageAttachmentId, image_blob);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }




          /// <summary>
          /// Wraps the downloaded bytes together with both ids parsed back to Guids. Data is null
          /// when the blocking download threw or the proxy returned null.
          /// </summary>
          public static void GetSecureMessageAttachmentResourceAsync(OceanBase ocean, string secureMessageId, string secureMessageAttachmentId, OceanAsyncCallback<AttachmentData> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<AttachmentData> result = null;
                try
                {
                    // The download runs before the ids are parsed, as in the upload path.
                    var data = GetSecureMessageAttachmentResource(ocean, secureMessageId, secureMessageAttachmentId);
                    result = new OceanAsyncResult<AttachmentData>(
                        new AttachmentData() { MessageId = Guid.Parse(secureMessageId), AttachmentId = Guid.Parse(secureMessageAttachmentId), Data = data });
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });
        }

          public static byte[] GetSecureMessageAttachmentResource(OceanBase ocean, string secureMessageId, string secureMessageAttachmentId)
        {
            // Null here is also what the callback's Data becomes on failure.
            byte[] result = null;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.GetSecureMessageAttachmentResource(secureMessageId, secureMessageAttachmentId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }



          /// <summary>
          /// Serves the thumbnail from the cache directory when a non-empty file exists there.
          /// Otherwise it downloads the thumbnail and stores it under the same name for next time.
          /// </summary>
          public static void GetSecureMessageThumbnailAttachmentAsync(OceanBase ocean, OceanFileCache cache, string file_ext, string secureMessageId, string secureMessageAttachmentId, OceanAsyncCallback<AttachmentData> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<AttachmentData> result = null;
                try
                {
                     //returned data
                    byte[] data = null;
                         
                //see if the file exists      
                    string cache_filename = Guid.Parse(secureMessageAttachmentId).ToString() + file_ext;
                    // The name and directory must be built the same way as in the thumbnail
                    // upload, or the two paths would stop sharing files.
                    var path = Path.Combine(cache.GetSecureMessagesCacheDir, cache_filename);
                    // A cache read failure is handled in the work item, leaving the callback with
                    // a null result.
                    if (File.Exists(path))
                    {
                        MineVik.Utility.Debug.WriteLine("Reading Thumbnail from cache: {0}", cache_filename);
                        data = File.ReadAllBytes(path);
                    }

                    //we didn't find the file in the cache so download it
                    if (data == null || data.Length == 0)
                    {
                        // A zero-length cache file counts as a miss, so the thumbnail is
                        // downloaded again and the empty file is overwritten.
                        data = GetSecureMessageThumbnailAttachment(ocean, secureMessageId, secureMessageAttachmentId);

                        // Only a non-empty download is written, so a failed fetch, which returns
                        // null, leaves no empty file behind.
                        if (string.IsNullOrEmpty(cache_filename) == false && data != null && data.Length > 0)
                        {
                            //write this thumbnail file to our cache
                            MineVik.Utility.Debug.WriteLine("Writing Thumbnail to cache: {0}", cache_filename);
                            File.WriteAllBytes(path, data);
                        }
                    }
                    // Data can still be null here when both the cache and the download came up
                    // empty. In that case the callback gets a result whose Data is null, not a
                    // null result.
                    result = new OceanAsyncResult<AttachmentData>(
                        new AttachmentData() { MessageId = Guid.Parse(secureMessageId), AttachmentId = Guid.Parse(secureMessageAttachmentId), Data = data });
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                finally
                {
                   if (callback != null )
                       callback(result);
                }
            });
        }

          public static byte[] GetSecureMessageThumbnailAttachment(OceanBase ocean, string secureMessageId, string secureMessageAttachmentId) 
        {
            // Null on any exception, which the async caller treats the same as an empty download.
            byte[] result = null;
            try
            {
                SecureMessageProxy proxy = new SecureMessageProxy(ocean);
                result = proxy.GetSecureMessageThumbnailAttachment(secureMessageId, secureMessageAttachmentId);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex, true);
            }

            return result;
        }

        #region Groups, SMS and read state

        /// <summary>
        /// Runs work on a pool thread and hands its result to the callback there; a failure is
        /// passed to the exception handler and the callback gets a null result.
        /// </summary>
        static void Run<T>(Func<T> work, OceanAsyncCallback<T> callback)
        {
            ThreadPool.QueueUserWorkItem(delegate
            {
                OceanAsyncResult<T> result = null;
                try
                {
                    // The work delegate runs inside the try, so exceptions from building the proxy
                    // and from the call itself both land in the catch.
                    result = new OceanAsyncResult<T>(work());
                }
                catch (Exception ex)
                {
                    ExceptionHandler.HandleException(ex, true);
                }
                // The callback is invoked after the catch, so it runs on the pool thread whether
                // or not work succeeded. An exception thrown by the callback itself is not caught
                // here.
                callback?.Invoke(result);
            });
        }

        /// <summary>Success is false when the server gave no id; Message is the post itself, so the
        /// caller finds it by the id it set.</summary>
        static SecureMessageResult Sent(Guid id, SecureMessageBase post)
        {
            // Success is decided only by whether the id is empty; nothing else in the server reply
            // is checked.
            return new SecureMessageResult { Success = id != Guid.Empty, Message = post };
        }

        /// <summary>
        /// Each method below builds its proxy inside the lambda, so construction also happens on
        /// the pool thread and its failures reach Run's catch.
        /// </summary>
        public static void GetSecureMessagingGroupsAsync(OceanBase ocean, string employeeId, OceanAsyncCallback<List<SecureMessageGroup>> callback)
        {
            Run(() => new SecureMessageProxy(ocean).GetSecureMessagingGroups(employeeId), callback);
        }

        public static void GetSecureMessagingGroupEntitiesAsync(OceanBase ocean, string employeeId, string groupId, OceanAsyncCallback<SecureMessageGroupResult> callback)
        {
            Run(() => new SecureMessageProxy(ocean).GetSecureMessagingGroupEntities(employeeId, groupId), callback);
        }

        public static void GetTotalUnreadMessageCountAsync(OceanBase ocean, string employeeId, OceanAsyncCallback<int> callback)
        {
            Run(() => new SecureMessageProxy(ocean).GetTotalUnreadMessageCount(employeeId), callback);
        }

        public static void GetEntityThreadInfoAsync(OceanBase ocean, Guid entityId, string entityTypeCode, OceanAsyncCallback<EntityThreadInfo> callback)
        {
            Run(() => new SecureMessageProxy(ocean).GetEntityThreadInfo(entityId, entityTypeCode), callback);
        }

        public static void GetSMSTemplatesAsync(OceanBase ocean, string search, int? page, int? pageSize, bool? activeOnly, OceanAsyncCallback<List<SMSTemplate>> callback)
        {
            Run(() => new SecureMessageProxy(ocean).GetSMSTemplates(search, page, pageSize, activeOnly), callback);
        }

        public static void GetSMSTemplateMergedTextAsync(OceanBase ocean, Guid entityId, string entityTypeCode, Guid templateId, OceanAsyncCallback<string> callback)
        {
            Run(() => new SecureMessageProxy(ocean).GetSMSTemplateMergedText(entityId, entityTypeCode, templateId), callback);
        }

        public static void PostSecureMessageAsync(OceanBase ocean, SecureMessagePost secureMessage, OceanAsyncCallback<SecureMessageResult> callback)
        {
            // A proxy exception never reaches Sent: it goes to Run's catch, and the callback then
            // gets a null result rather than a result with Success false.
            Run(() => Sent(new SecureMessageProxy(ocean).PostSecureMessage(secureMessage), secureMessage), callback);
        }

        public static void PostSMSSecureMessageAsync(OceanBase ocean, SecureMessageSMSPost smsMessage, OceanAsyncCallback<SecureMessageResult> callback)
        {
            // SMS posts share SecureMessageResult with ordinary posts; Message holds the
            // SecureMessageSMSPost that was passed in.
            Run(() => Sent(new SecureMessageProxy(ocean).PostSMSSecureMessage(smsMessage), smsMessage), callback);
        }

        public static void PostSecureMessageReadAsync(OceanBase ocean, ReadUnreadDto messages, OceanAsyncCallback<SecureMessageReadUnread> callback)
        {
            // Read and unread go through one proxy call: this variant passes false and the unread
            // variant passes true. It overloads the string-array PostSecureMessageReadAsync, and
            // the argument types pick which one runs.
            Run(() => new SecureMessageProxy(ocean).PostSecureMessageReadUnread(messages, false), callback);
        }

        public static void PostSecureMessageUnreadAsync(OceanBase ocean, ReadUnreadDto messages, OceanAsyncCallback<SecureMessageReadUnread> callback)
        {
            // Identical to the read variant except for the true flag.
            Run(() => new SecureMessageProxy(ocean).PostSecureMessageReadUnread(messages, true), callback);
        }
        #endregion
    }

}
