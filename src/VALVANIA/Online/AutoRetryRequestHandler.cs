/*
 * Waits on an already sent request and resends it when it fails, within a limited number of passes
 * and time. The first pass of Run only waits; later passes call Resend. Timeouts back off with a
 * random, growing delay, and a lost connection pauses the loop until reachability returns. With
 * the popup option on, exhausted or failed attempts wait on m_retryingConnection, which
 * CancelRequestRun or the no-internet routine clear, and the loop keeps going.
 */
using System;
using System.Collections;
using AppServer;
using UnityEngine;

namespace VALVANIA.Online
{
    public class AutoRetryRequestHandler
    {
        private const float c_retryDelayBase = 2.5f;
        private const float c_retryDelayMax = 30f;
        private const float c_maxRetryDuration = 10f;
        private const int c_maxRetryCount = 3;

        private bool m_showPopup;
        private bool m_retryingConnection;
        private bool m_retryingRequest;
        private int m_retryCount;
        private BasicAsyncOperation m_request;

        public AutoRetryRequestHandler(BasicAsyncOperation request)
        {
            m_request = request;
            // Called with the defaults, so showPopup starts false; showPopup is the only option
            // kept.
            Configure();
        }

        public BasicAsyncOperation Request
        {
            get { return m_request; }
        }

        public bool IsSuccessful
        {
            get { return m_request != null && m_request.IsSuccessful; }
        }

        public void Configure(bool showSpinner = true, bool blockInput = true, bool darkenate = true, bool showPopup = false, ErrorContext errorContext = null)
        {
            m_showPopup = showPopup;
        }

        public IEnumerator Run()
        {
            var retryDelay = 0f;
            // With a count of 3, the first pass waits on the original send and the next two resend
            // it, giving at most three attempts unless the popup keeps the loop going.
            m_retryCount = c_maxRetryCount;
            // Retries also stop once ten real seconds have passed since Run began.
            var giveUpTime = Time.realtimeSinceStartup + c_maxRetryDuration;

            m_retryingConnection = false;
            m_retryingRequest = true;

            while (m_retryingRequest)
            {
                m_retryCount--;

                // The first pass waits on the request already sent; each later pass sends it again.
                if (m_retryCount < c_maxRetryCount - 1)
                {
                    m_request.Resend();
                }
                yield return m_request.Wait();

                //Retry if we timed out
                if (!m_request.IsSuccessful && m_request.Request != null && m_request.Status.Error == AppServer.Error.TimeOut)
                {
                    //Delay before retrying
                    if (m_retryCount > 0 && giveUpTime > Time.realtimeSinceStartup)
                    {
                        // Each delay is drawn between 2.5 seconds and three times the previous
                        // delay, capped at 30; e.g. after a 4 second wait the next lies between
                        // 2.5 and 12.
                        retryDelay = Mathf.Min(c_retryDelayMax, UnityEngine.Random.Range(c_retryDelayBase, retryDelay * 3));
                        yield return new WaitForSeconds(retryDelay);
                    }
                    //Show error
                    else if (m_showPopup)
                    {
                        yield return HandleRetryErrorDialogAndDarkenator(null);
                    }
                }
                //Try to resend if we're not successful and haven't timed out
                else if (!m_request.IsSuccessful && m_request.Request != null)
                {
                    if (Application.internetReachability == NetworkReachability.NotReachable)
                    {
                        m_retryingConnection = true;
                        // Blocks until the connection returns or something clears
                        // m_retryingConnection, such as CancelRequestRun or the no-internet routine.
                        yield return new WaitWhile(() => m_retryingConnection && Application.internetReachability == NetworkReachability.NotReachable);
                        m_retryingConnection = false;
                        // continue skips the time check below, so after reconnecting only the
                        // remaining count decides whether to try again.
                        m_retryingRequest = m_retryingRequest && m_retryCount > 0;
                        continue;
                    }
                    else if (m_showPopup)
                    {
                        yield return HandleRetryErrorDialogAndDarkenator(null);
                    }
                }
                else
                {
                    // Success, or a missing underlying Request, ends the run.
                    yield break;
                }

                m_retryingRequest = m_retryingRequest && ((m_retryCount > 0 && giveUpTime > Time.realtimeSinceStartup) || m_showPopup);
            }
        }

        private void CancelRequestRun()
        {
            m_retryingConnection = false;
            m_retryingRequest = false;
        }

        private void NoInternetRetryRequest()
        {
            var onlineService = ManagerCollection.Get<OnlineServiceManager>();
            // Hosted on OnlineServiceManager; the routine clears m_retryingConnection, which
            // releases any wait in Run.
            onlineService.StartCoroutine(NoInternetRetryRequestRoutine());
        }

        private IEnumerator NoInternetRetryRequestRoutine()
        {
            m_retryingConnection = false;
            yield break;
        }

        private IEnumerator HandleRetryErrorDialogAndDarkenator(UiServerRequestDarkenator darkenator)
        {
            // Blocks Run until m_retryingConnection is cleared elsewhere.
            m_retryingConnection = true;
            yield return new WaitWhile(() => m_retryingConnection);
        }
    }
}
