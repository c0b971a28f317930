/*
 * Controls a preview worker: start it, request exit, wait for it, and clear either queue.
 */
using System;

namespace ObjectBrowser.Environment
{
    interface IPreviewForwarderThread
    {
        void Start();
        void RequestExit();
        void BlockUntilFinished();
        void ClearUrgentQueue();
        void ClearStandardQueue();
    }
}
