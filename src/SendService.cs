/*
 * Sends locally stored events to the server as registrations with their photos attached, both on
 * demand and from a background timer that retries the events EventEntity.List returns.
 * TrySendAsync checks connectivity and the Wi-Fi-only setting, posts the registration, maps the
 * server's status to a SendResult and then uploads images against the returned id. SendAsync and
 * the timer act on that result: OK and INVALED delete the event and its photos, NOT_ALLOWED marks
 * the event as a draft, and other results leave it stored for a later pass. Listeners learn the
 * remaining event and draft counts through two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Timers;
using System.Threading.Tasks;

using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;

using ProMISe.Custom;
using ProMISe.Droid.Json;
using ProMISe.Entities;
using Xamarin.Essentials;

using RegistrationDTO = ProMISe.Json.RegistrationDTO;
using ProMISe.Json;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Net.Http;

namespace ProMISe
{
    public class SendService
    {
        public delegate void EventsSentDelegate(int messagesLeft);
        public delegate void EventsDraftDelegate(int draftsLeft);
        public event EventsSentDelegate OnEventsSent;
        public event EventsDraftDelegate OnEventsDraft;
        /// <summary>
        /// A System.Timers.Timer, so Elapsed runs on a thread-pool thread, not the UI thread.
        /// </summary>
        readonly Timer timer;
        readonly Context context;

        /// <summary>
        /// TrySendAsync produces these results. OK means success. INVALED comes from a server
        /// "ERROR" status or an unexpected exception. NOT_ALLOWED comes from a "NOT_ALLOWED"
        /// status. WIFI_BLOCK means the Wi-Fi-only setting blocked sending. ERROR covers no
        /// internet, a failed request or a reply other than 200.
        /// </summary>
        public enum SendResult
        {
            OK,
            ERROR,
            INVALED,
            WIFI_BLOCK,
            NOT_ALLOWED
        }

        public SendService(Context context)
        {
            this.context = context;
            // Polling starts at construction: a pass over stored events runs every 5000 ms.
            timer = new Timer() { Interval = 5000 };
            timer.Elapsed += TimerElapsed;
            timer.Start();
        }

        async void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            Logger.Log("Send timer running");
            // The timer is stopped for the whole pass and restarted in finally, so no new ticks
            // are raised while this pass awaits sending. The restart also runs after an exception.
            timer.Stop();

            try
            {
                List<EventEntity> events = EventEntity.List();

                foreach (EventEntity eventEntity in events)
                {
                    List<PhotoEntity> photoEntities = PhotoEntity.List(eventEntity);


                    Logger.Log("Number of photos found: " + photoEntities.Count);
                    SendResult result = await TrySendAsync(eventEntity, photoEntities);

                    // Same deletion rule as SendAsync: a registration the server rejected with
                    // "ERROR" is dropped just like a sent one, so it is not retried.
                    if (result == SendResult.INVALED || result == SendResult.OK)
                    {
                        Logger.Log("Deleting photos");
                        eventEntity.Delete();

                        DatabaseManager.DeletePhotoEntities(photoEntities);

                        Logger.Log("Delete done.");

                    } else if (result == SendResult.NOT_ALLOWED)
                    {
                        // The event is marked as a draft and saved, and the new draft count is
                        // reported.
                        eventEntity.IsDraft = true;
                        eventEntity.Save();
                        OnEventsDraft(EventEntity.Count(draft: true));
                    }

                    // Raised after every event, whatever the result, with the current
                    // EventEntity.Count().
                    OnEventsSent?.Invoke(EventEntity.Count());
                    Logger.Log("Show database:");
                    DatabaseManager.ShowDatabase();
                }
            }
            catch(Exception ex)
            {
                // Any exception ends the pass early; the events not yet reached wait for the next
                // tick.
                Logger.Log(ex.Message);
            }
            finally
            {
                timer.Enabled = true;
                timer.Start();
            }
        }

        static string ToUTCString(DateTime time)
        {
            // Produces the UTC date, a literal T, the 24-hour time and the suffix "Z[UTC]".
            // Quoting the separators keeps culture-specific date and time separators out of the
            // output.
            return time.ToUniversalTime().ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z[UTC]'");
        }

        /// <summary>
        /// Used for an immediate send. On OK or INVALED the event and its photos are deleted.
        /// Otherwise a non-draft event is saved, becoming a draft on NOT_ALLOWED, and its photos
        /// are linked to it. An event that is already a draft is left untouched.
        /// </summary>
        public async Task<SendResult> SendAsync(EventEntity eventEntity, List<PhotoEntity> photoEntities)
        {
            SendResult result = await TrySendAsync(eventEntity, photoEntities);

            if (result == SendResult.INVALED || result == SendResult.OK)
            {
                Logger.Log("Server error or entity successfully sent. Deleting entity.");
                eventEntity.Delete();

                DatabaseManager.DeletePhotoEntities(photoEntities);

                return result;

            } else if (!eventEntity.IsDraft)
            {
                if (result == SendResult.NOT_ALLOWED)
                {
                    eventEntity.IsDraft = true;
                }

                eventEntity.Save();

                foreach (PhotoEntity photoEntity in photoEntities)
                {
                    // Each photo is linked only after the event is saved, and stored under this
                    // event's Id.
                    photoEntity.EventId = eventEntity.Id;
                    photoEntity.Save();
                }
            }

            return result;
        }

        public async Task<SendResult> TrySendAsync(EventEntity eventEntity, List<PhotoEntity> photoEntities)
        {
            NetworkAccess accessType = Connectivity.NetworkAccess;

            // Only logs each active connection type; the result is not used for the decision.
            CrossConnectivity.Current.ConnectionTypes.ForEach(type =>
            {
                Logger.Log(type.ToString());
            });

            // The Wi-Fi-only check runs before the internet check. With Wi-Fi-only on and Wi-Fi
            // off, the result is WIFI_BLOCK even when no network is available at all.
            if (context.IsWifiOnly && !IsWifiEnabled())
            {
                Logger.Log("Blocking send by WiFi setting.");

                return SendResult.WIFI_BLOCK;
            }

            if (accessType != NetworkAccess.Internet)
            {
                Logger.Log("Both WiFi and Cellular are disabled.");
                return SendResult.ERROR;
            }

            Logger.Log("Event entity path: " + eventEntity?.ToString());
            try
            {
                RegistrationDTO registrationDto = CreateRegistrationDto(eventEntity);
                var response = await context.PromiseApi.SendRegistrationDto(registrationDto);

                // Any status other than exactly 200 counts as ERROR, so the event stays stored; a
                // 201 also lands here.
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    Logger.Log("Response was null. Deleting registration. Unable to register.");
                    return SendResult.ERROR;
                }

                string content = await response.Content.ReadAsStringAsync();
                Logger.Log("Send registration response: " + content);
                RegistrationResponseDTO responseDto = JsonConvert.DeserializeObject<RegistrationResponseDTO>(content);
                if (responseDto == null)
                {
                    return SendResult.ERROR;
                }

                Logger.Log("Response status: " + responseDto.Status);
                // Only "ERROR" and "NOT_ALLOWED" are special. Any other status, including a null
                // one, is treated as success, and its Id is used for the images.
                switch (responseDto.Status)
                {
                    case "ERROR":
                        return SendResult.INVALED;
                    case "NOT_ALLOWED":
                        return SendResult.NOT_ALLOWED;
                    default:
                        Logger.Log("Received id: " + responseDto.Id);

                        break;
                }

                Logger.Log("Photo entities found: " + photoEntities.Count);
                // An image failure never changes the result. The registration already exists, so
                // OK is returned even if no photo arrives.
                if (photoEntities.Count > 0)
                {
                    List<ImageDTO> imageDtos = new List<ImageDTO>();
                    foreach (var photo in photoEntities)
                    {
                        try
                        {
                            var dto = new ImageDTO()
                            {
                                Base64String = photo.Base64,
                                DateAdded = registrationDto.StartDateTime,
                                FileFormat = "jpg"
                            };

                            try
                            {
                                // Reads the enterprise_id claim from the context's JWT payload. A
                                // missing claim, a missing token or a non-integer value falls back
                                // to -1.
                                dto.EnterpriseId = int.Parse(context.JwtSecurityToken.Payload["enterprise_id"].ToString());
                            }
                            catch (Exception)
                            {
                                dto.EnterpriseId = -1;
                            }

                            imageDtos.Add(dto);
                        }
                        catch (System.IO.FileNotFoundException)
                        {
                            Logger.Log("Unable to find: " + photo.SystemPath);
                        }
                    }

                    Logger.Log("Sending photos: " + imageDtos.Count);
                    try
                    {
                        await context.PromiseApi.SendImageDtos(responseDto.Id, imageDtos);
                    }
                    catch (Exception)
                    {
                        Logger.Log("Error sending photo's. This error will be ignored, because it is not a priority");
                    }
                }

                return SendResult.OK;
            }
            catch (HttpRequestException e)
            {
                Logger.Log("Request exception: " + e.Message);
                return SendResult.ERROR;
            }
            catch(Exception)
            {
                return SendResult.INVALED;
            }
        }

        static bool IsWifiEnabled()
        {
            // True whenever Wi-Fi is among the active connection types, even if cellular is also
            // active.
            return CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi);
        }

        /// <summary>
        /// StartTime and EndTime must have values, because .Value on a null throws. Demo mode sends
        /// status 3 and also sets the user as corrector; otherwise the status is 1. An OperatorTime
        /// of zero or less is sent as null.
        /// </summary>
        RegistrationDTO CreateRegistrationDto(EventEntity eventEntity)
        {
            var registrationDto = new RegistrationDTO
            {
                RegistratorId = context.UserId,
                Status = context.DemoMode ? 3 : 1,
                OperatorTime = eventEntity.OperatorTime > 0 ? eventEntity.OperatorTime : (int?)null,
                StartDateTime = ToUTCString(eventEntity.StartTime.Value),
                EndDateTime = ToUTCString(eventEntity.EndTime.Value),
                Comment = eventEntity.Description,
                TreeVersion = eventEntity.TreeVersion,
                Path = eventEntity.Path,
            };

            if (context.DemoMode)
            {
                registrationDto.CorrectorId = context.UserId;
            }

            return registrationDto;
        }
    }
}
