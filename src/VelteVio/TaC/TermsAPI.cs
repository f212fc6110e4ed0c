/*
 * Posts a player's consent record to a web endpoint from a coroutine and reports success through a
 * callback. PostConsent starts _PostConsent wrapped by Catch, so a thrown exception is logged and
 * reported as false. Otherwise _PostConsent picks the dev or live URL from the args. It sends the
 * device id, app identifier, language and the two legal links as form fields, and reports whether
 * the request avoided both network and HTTP errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using VelteVio.TaC.Internal;

namespace VelteVio.TaC
{
    public class TermsAPI : MonoBehaviour
    {
        [FormerlySerializedAs("endpointUrl")]
        public string liveEndpointUrl;
        [FormerlySerializedAs("endpointUrl")]
        public string devEndpointUrl;

        /// <summary>
        /// If the returned coroutine is stopped before it finishes, callback is never called.
        /// </summary>
        public Coroutine PostConsent(PostConsentArgs args, Action<bool> callback)
        {
            return StartCoroutine(
                _PostConsent(args, callback)
                    .Catch(e =>
                    {
                        Debug.LogException(e, this);
                        callback(false);
                    })
            );
        }

        private IEnumerator _PostConsent(PostConsentArgs args, Action<bool> callback)
        {
            var isDev = args.developmentMode;
            var endpointUrl = isDev ? devEndpointUrl : liveEndpointUrl;

            var data = new Dictionary<string, string>
            {
                { "id", SystemInfo.deviceUniqueIdentifier },
                { "game", Application.identifier },
                { "lang", args.language.ToString() },
                { "legal.terms_conditions", args.termsUrl },
                { "legal.privacy_policy", args.privacyUrl },
            };

            // Sent as a form post; keys with dots are field names expected by the server. Disposed,
            // with its handlers, when the coroutine ends or throws.
            using var uwr = UnityWebRequest.Post(endpointUrl, data);

            // The request body and the response are logged only when running in the editor.
            if (Application.isEditor)
            {
                Debug.LogFormat(this, "[TaC] Request Body: {0}", Encoding.UTF8.GetString(uwr.uploadHandler.data));
            }

            yield return uwr.SendWebRequest();
            if (uwr.isNetworkError)
            {
                Debug.LogWarningFormat(this, "[TaC] Network Error: {0}", uwr.error);
            }
            else if (uwr.isHttpError)
            {
                Debug.LogWarningFormat(this, "[TaC] HTTP Error: {0} {1}", uwr.responseCode, uwr.error);
            }

            if (Application.isEditor)
            {
                Debug.LogFormat(this, "[TaC] UWR Status Code: {1}\nResponse: {0}", uwr.downloadHandler.text, uwr.responseCode);
            }

            // An HTTP error status counts as failure just like a connection error; any other
            // completed request counts as success.
            bool success = !uwr.isNetworkError && !uwr.isHttpError;
            callback(success);
        }

        public struct PostConsentArgs
        {
            public SystemLanguage language;
            public string termsUrl;
            public string privacyUrl;
            public bool developmentMode;
        }
    }
}
