/*
 * Feeds preview requests from two blocking queues, urgent and standard, to PreviewCreator on one
 * worker thread. Callers enqueue through ForwardRequest or ForwardRequestsImmediately. The worker
 * waits for a request from either queue, and requests whose preview already exists are not passed
 * on. Other requests get their model data prepared and are handed to PreviewCreator's urgent or
 * standard queue, matching the queue they came from. The lifecycle order is Start, then
 * RequestExit to cancel, then BlockUntilFinished to join.
 */
using Extensions;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.Environment;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace ObjectBrowser
{
    public class PreviewRequestForwarder : IPreviewForwarderThread
    {
        private BlockingCollection<IHasPreview> _standardRequests = new BlockingCollection<IHasPreview>();
        private BlockingCollection<IHasPreview> _urgentRequests = new BlockingCollection<IHasPreview>();
        private Thread _previewRequestThread;
        private readonly string _threadName;
        private CancellationTokenSource _cancelProcessing;

        public PreviewRequestForwarder(string threadName)
        {
            _threadName = threadName;
            SessionEnvironment.RegisterComponent(this, this);
        }

        void IPreviewForwarderThread.Start()
        {
            _previewRequestThread = new Thread(Run);
            _previewRequestThread.Name = _threadName;
            _previewRequestThread.Priority = ThreadPriority.Normal;
            // The token source is made before the thread starts, because Run reads its token at
            // once.
            _cancelProcessing = new CancellationTokenSource();
            _previewRequestThread.Start(this);
        }

        void IPreviewForwarderThread.RequestExit()
        {
            // The token source is created in Start before the thread runs, so this reaches it.
            if (_cancelProcessing != null)
                _cancelProcessing.Cancel();
        }

        /// <summary>
        /// Run leaves its loop only through cancellation, so RequestExit must be called first or
        /// this Join waits forever. The field is cleared afterwards, so a later Start makes a new
        /// thread.
        /// </summary>
        void IPreviewForwarderThread.BlockUntilFinished()
        {
            // Block:
            if (_previewRequestThread != null)
                _previewRequestThread.Join();

            _previewRequestThread = null;
        }

        void IPreviewForwarderThread.ClearStandardQueue()
        {
            // Takes items with a zero timeout until none is left, so this never blocks. A request
            // the worker has already taken still goes ahead.
            _standardRequests.Clear();
        }

        void IPreviewForwarderThread.ClearUrgentQueue()
        {
            _urgentRequests.Clear();
        }

        /// <summary>
        /// Static because it is the thread's start method; the forwarder arrives as the argument
        /// passed to Start.
        /// </summary>
        private static void Run(object o)
        {
            PreviewRequestForwarder forwarder = o as PreviewRequestForwarder;

            CancellationToken cancelProcessingToken = forwarder._cancelProcessing.Token;

            var queues = new BlockingCollection<IHasPreview>[] { 
                forwarder._urgentRequests, forwarder._standardRequests };

            while (true)
            {
                IHasPreview request;
                int queueIndex = -1;
                try
                {
                    // The -1 timeout waits without limit. The returned index is the position in
                    // queues, 0 for urgent and 1 for standard. Cancellation throws, which ends the
                    // thread and leaves any queued requests unprocessed.
                    queueIndex = BlockingCollection<IHasPreview>.TryTakeFromAny(queues, out request, -1, cancelProcessingToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                // A request whose preview already exists is not forwarded; in design-center mode
                // the existing preview is still reported.
                if (request.PreviewExists)
                {
                    if (ALDCSupport.CALLFROMDESIGNCENTER)
                        ALDCSupport.SignPreviewGenerated(request);
                    continue;
                }
                //
                // Let the data model prepare for rendering (at least 3ds file available)
                request.PrepareModelData();
                //
                switch (queueIndex)
                {
                    case 0: // urgent requests are handled immediately
                        PreviewCreator.AddUrgentRequest(request);
                        break;

                    case 1: // standard priority requests have lower priority
                        PreviewCreator.AddStandardRequest(request);
                        break;
                }
            }
        }

        internal void ForwardRequest(IHasPreview request)
        {
            _standardRequests.Add(request);
        }

        internal void ForwardRequestsImmediately(IHasPreview request)
        {
            _urgentRequests.Add(request);
        }
    }
}
