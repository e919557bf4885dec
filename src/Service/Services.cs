/*
 * Downloads the backend's database file and supplies the app's UI strings. RadiologyService builds
 * a download URL that differs on each call and passes it to the Uri overload. That overload
 * streams the bytes through a WebClient into a new temporary file and completes a task with the
 * file's path once the completion event fires. TranslationService holds fixed English and French
 * tables. Its t method picks a table from App.Lang on each call, while the language code and name
 * helpers read UserSettings.Language.
 */
using Android.Content;
using RadiologyMeasurements.Models;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using RadiologyMeasurements.Settings;
using System.Threading;
using Android.Content.Res;

namespace RadiologyMeasurements.Service
{
    public class RadiologyService
    {

        /// <summary>
        /// Created once per service with the backend root as its base address; the trailing slash
        /// makes relative request paths resolve under that root instead of replacing its last
        /// segment.
        /// </summary>
        HttpClient client;

        public RadiologyService()
        {
            client = new HttpClient();

            client.BaseAddress = new Uri($"{App.BackendUrl}/");
        }

        public async Task<string> Download(CancellationToken cancellationToken)
        {
            // The current tick count as the query string makes each request URL distinct, so a
            // cache keyed on the URL cannot match an earlier request; the no-cache policy below
            // adds to this.
            Uri uri = new Uri(string.Format("{0}/publish/downloadv2?{1}", App.BackendUrl, DateTime.Now.Ticks));
            string dstFullPath = await Download(uri, cancellationToken);
            return dstFullPath;
        }

        public Task<string> Download(Uri uri, CancellationToken cancellationToken)
        {
            // The task is completed from the DownloadDataCompleted handler rather than awaited
            // here, so the method returns at once; callers must await the returned task to get the
            // path or the failure.
            var tcs = new TaskCompletionSource<string>();
            try
            {
                // A new GUID names each temporary file, so repeated or overlapping downloads do
                // not share a path.
                var fileName = System.Guid.NewGuid().ToString();
                string dstFullPath = RadiologyMeasurements.Droid.Helpers.FileAccessHelper.GetTmpFilePath(fileName);

                WebClient webClient = new WebClient();

                // Cancelling the token calls CancelAsync on the client. The completion event still
                // fires, and cancellation then ends as a faulted task, either through e.Error or
                // because reading e.Result of a cancelled operation throws into the catch below.
                var registration = cancellationToken.Register(webClient.CancelAsync);

                webClient.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                webClient.Headers.Add("Cache-Control", "no-cache");

                webClient.DownloadDataCompleted += (s, e) =>
                {
                    try
                    {
                        if (e.Error != null)
                        {
                            tcs.SetException(e.Error);
                            return;
                        }
                        var bytes = e.Result;
                        System.IO.File.WriteAllBytes(dstFullPath, bytes);
                        tcs.SetResult(dstFullPath);

                    }
                    catch (Exception ex)
                    {
                        tcs.SetException(ex);
                    }
                    finally
                    {
                        // Unregisters the cancel callback whatever the outcome, so a later cancel
                        // of the shared token does not touch a finished client, which goes too.
                        registration.Dispose();
                        webClient.Dispose();
                    }
                };

                webClient.DownloadDataAsync(uri);

            }
            catch (Exception ex)
            {
                // Synchronous failures, such as a bad temporary path or DownloadDataAsync
                // throwing, fault the same task instead of propagating, so callers handle one
                // failure path.
                tcs.SetException(ex);
            }

            return tcs.Task;

        }
    }

    public class TranslationService
    {

        /// <summary>
        /// Maps each supported language code to its display name; being static, it is shared by
        /// every instance, and GetCurrentLanguageName falls back to its "EN" entry.
        /// </summary>
        static public Dictionary<string, string> Languages = new Dictionary<string, string>()
        {
            { "FR", "Français" },
            { "EN", "English" }
        };

        Dictionary<string, string> en;
        Dictionary<string, string> fr;

        public TranslationService()
        {
            en = new Dictionary<string, string>() {
                { "CANCEL", "Cancel" },
                { "ABOUT_US", "About us" },
                { "TERMS_OF_USE", "Terms of use" },
                { "CHOOSE_LANGUAGE", "Choose your language" },
                { "RATE_RADIOLOGYMEASUREMENTS", "Rate Radiology Measurements" },
                { "SEND_FEEDBACKS", "Send feedback" },
                { "LANGUAGE", "Language" },
                { "MALE", "Male" }, { "FEMALE", "Female" }, { "CHILD", "Child" },
                { "SEARCH_MALE", "Search Male" }, { "SEARCH_FEMALE", "Search Female" }, { "SEARCH_CHILD", "Search Child" }, { "CHOOSE", "Choose"},
                { "CONGRATULATIONS", "Congratulations" },
                { "PURCHASE_RESTORED", "Purchase restored" },
                { "YOU_CAN_NOW_ACCESS_ALL_DATA", "You can now access to all data" },
                { "OK", "OK" },
                { "PURCHASE_FULL_VERSION_", "Purchase Full Version?" },
                { "WILL_UNLOCK_ALL_ITEMS", "This will unlock all items" },
                { "ERROR", "Error" },
                { "CAN_NOT_CONNECT_TO_STORE", "Can not connect to the Store" },
                { "BUY", "Buy" },
                { "RESTORE_PURCHASES", "Restore purchases" },
                { "ABOUT", "About" },
                { "HOMME", "Male" }, { "FEMME", "Female" }, { "ENFANT", "Child" },
                { "FEEDBACK_SUBJECT", "Feedback on RadiologyMeasurements" },
                { "DEVICE_CANNOT_SEND_EMAIL", "Your device cannot send email" },
                { "SEND_EMAIL___", "Send mail..." },
                { "NO_EMAIL_CLIENT_INSTALLED", "No mail client installed." },
                { "BACK", "Back" },
                { "SYNC_FIRST_SYNC", "Downloading data, please wait..." },
                { "SYNC_FOLLOWING_SYNC", "Searching for updates" },
                { "SYNC_SKIP", "Skip" }
            };

            fr = new Dictionary<string, string>() {
                { "CANCEL", "Annuler" },
                { "ABOUT_US", "Qui sommes nous" },
                { "TERMS_OF_USE", "Conditions d'utilisation" },
                { "CHOOSE_LANGUAGE", "Choisissez votre langue" },
                { "RATE_RADIOLOGYMEASUREMENTS", "Noter Radiology Measurements" },
                { "SEND_FEEDBACKS", "Envoyer un commentaire" },
                { "LANGUAGE", "Langue" },
                { "MALE", "Homme" }, { "FEMALE", "Femme" }, { "CHILD", "Enfant" },
                { "SEARCH_MALE", "Chercher dans Homme" }, { "SEARCH_FEMALE", "Chercher dans Femme" }, { "SEARCH_CHILD", "Chercher dans Enfant" }, { "CHOOSE", "Choisir"},
                { "CONGRATULATIONS", "Félicitations" },
                { "PURCHASE_RESTORED", "Achats restaurés" },
                { "YOU_CAN_NOW_ACCESS_ALL_DATA", "Vous pouvez maintenant accéder à l'ensemble des données" },
                { "OK", "OK" },
                { "PURCHASE_FULL_VERSION_", "Acheter la version complète ?" },
                { "WILL_UNLOCK_ALL_ITEMS", "Débloquera tous les éléments" },
                { "ERROR", "Erreur" },
                { "CAN_NOT_CONNECT_TO_STORE", "Connexion au Store impossible" },
                { "BUY", "Acheter" },
                { "RESTORE_PURCHASES", "Restaurer les achats" },
                { "ABOUT", "A propos" },
                { "HOMME", "Homme" }, { "FEMME", "Femme" }, { "ENFANT", "Enfant" },
                { "FEEDBACK_SUBJECT", "Feedback concernant RadiologyMeasurements" },
                { "SEND_EMAIL___", "Envoi du mail..." },
                { "NO_EMAIL_CLIENT_INSTALLED", "Pas de client email installé" },
                { "BACK", "Retour" },
                { "SYNC_FIRST_SYNC", "Chargement des données en cours.\n Patientez svp…" },
                { "SYNC_FOLLOWING_SYNC", "Recherche de mises à jour" },
                { "SYNC_SKIP", "Ignorer" }
            };
        }
        /// <summary>
        /// Uses the French table only when App.Lang is exactly "FR", and English otherwise,
        /// including a null or lowercase "fr" code; an unknown key comes back unchanged, e.g.
        /// t("MISSING") returns "MISSING".
        /// </summary>
        public string t(string key)
        {
            string code = App.Lang;
            Dictionary<string, string> lang = en;
            if (code == "FR") lang = fr;

            if (!lang.ContainsKey(key))
            {
                return key;
            }

            return lang[key];
        }

        public string GetCurrentLanguageCode()
        {
            string lang = UserSettings.Language;
            return lang;
        }

        /// <summary>
        /// Returns the display name for UserSettings.Language, e.g. "FR" gives "Français"; a null
        /// or unlisted code gives "English".
        /// </summary>
        public string GetCurrentLanguageName()
        {
            string lang = UserSettings.Language;

            if (lang != null && Languages.ContainsKey(lang))
            {
                return Languages[lang];
            }

            return Languages["EN"];
        }
    }
}
