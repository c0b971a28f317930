/*
 * Runs one background thread that turns queued IHasPreview requests into JPEG previews. Callers
 * add items to an urgent or a standard BlockingCollection, and the worker takes them from either
 * one. For each item it reads the model data into an At3dThumbnailMaker and writes a JPEG to the
 * item's bitmap path. On success it signs the item, and also the design center when running inside
 * it. StartAccutransModule creates the token and the thread, and StopAccutransModule cancels the
 * wait and joins the thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Extensions;

namespace ObjectBrowser.AccutransDll
{
    static class PreviewCreator
    {

        /// <summary>
        /// Add to BlockingCollection a standard preview request.
        /// </summary>
        /// <param name="hp"></param>
        internal static void AddStandardRequest(IHasPreview hp)
        {
            _pendingStandardRequests.Add(hp);
        }

        /// <summary>
        /// Add to BlockingCollection an urgent preview request. E.g. double clicked model's preview.
        /// </summary>
        /// <param name="hp"></param>
        internal static void AddUrgentRequest(IHasPreview hp)
        {
            _pendingUrgentRequests.Add(hp);
        }
        
        /// <summary>
        /// Start thumbnail engine bound to this application.
        /// Call it once at startup.
        /// </summary>
        internal static void StartAccutransModule()
        {
            // The engine is created inside the thread body, so it is built, used and disposed only
            // on this worker thread.
            _accuThread = new Thread(new ThreadStart(StartThread));
            _accuThread.Name = "At3dThumbnailMaker";
            // Made before the thread starts, so a stop that comes at once still cancels it.
            _cancelProcessing = new CancellationTokenSource();
            _accuThread.Start();
        }
        
        internal static void StopAccutransModule()
        {
            // Cancelling only interrupts the blocking take; a render already in progress runs to
            // its end before Join returns.
            if (_cancelProcessing != null) { _cancelProcessing.Cancel(); }
            if (_accuThread != null) { _accuThread.Join(); }
        }
        
        internal static bool IsAccutransModuleRunning() { return _accuThread != null; }

        internal static void ClearPendingRequests()
        {
            ClearUrgentRequests();
            ClearStandardRequests();
        }

        internal static void ClearUrgentRequests()
        {
            _pendingUrgentRequests.Clear();
        }

        internal static void ClearStandardRequests()
        {
            _pendingStandardRequests.Clear();
        }

        #region misc

        #region private thread starter stuff

        private static void StartThread()
        {
            At3dThumbnailMaker ath = new At3dThumbnailMaker();

            // The urgent collection is listed first, so TryTakeFromAny checks it first and
            // double-clicked models jump ahead of the standard queue.
            BlockingCollection<IHasPreview>[] blockers = new[] { _pendingUrgentRequests, _pendingStandardRequests };
            while (true)
            {
                IHasPreview ihp = null;
                try
                {
                    // A timeout of -1 waits with no limit. Cancellation throws
                    // OperationCanceledException, and the break leads to StopEngine and Dispose
                    // below.
                    BlockingCollection<IHasPreview>.TryTakeFromAny(blockers, out ihp, -1, _cancelProcessing.Token);
                }
                catch (OperationCanceledException) { break; }

                // Zoom is set again for every request, so each model starts from the same value
                // whatever the previous one left behind.
                ath.Zoom = 4;
                ModelData md = ihp.ModelData;
                string bitmapPath = ihp.BitmapPath;
                // If either the read or the JPEG write fails, the item is dropped without any
                // signal and is not queued again.
                if (md.ReadTo(ath))
                {
                    if (ath.WriteJpg(bitmapPath))
                    {
                        ihp.SignPreviewGenerated();
                        if (ALDCSupport.CALLFROMDESIGNCENTER)
                        {
                            ALDCSupport.SignPreviewGenerated(ihp);
                        }
                    }
                }
            }
            ath.StopEngine();
            ath.Dispose();
        }
        #endregion

        private static readonly object _syncRoot = new object();

        private static BlockingCollection<IHasPreview> _pendingStandardRequests = new BlockingCollection<IHasPreview>();
        private static BlockingCollection<IHasPreview> _pendingUrgentRequests = new BlockingCollection<IHasPreview>();

        private static CancellationTokenSource _cancelProcessing = null;
        private static Thread _accuThread = null;

        #endregion
    }
}
