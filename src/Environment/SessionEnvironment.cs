/*
 * Holds the registered preview forwarder threads and runs session start and stop: start brings up
 * the Accutrans modules of PreviewCreator and, outside design-center calls, of ModelPreviewPanel,
 * then starts each thread; stop empties all request queues, signals every thread, waits for each,
 * and only then stops the modules.
 */
using System.Collections.Generic;
using ObjectBrowser.AccutransDll;
using ObjectBrowser.UserInterface;

namespace ObjectBrowser.Environment
{
    internal static class SessionEnvironment
    {
        private static Dictionary<IPreviewForwarderThread, object> _registeredComponents =
            new Dictionary<IPreviewForwarderThread, object>();
        private static List<At3dModule> _accutransModules = new List<At3dModule>();

        /// <summary>
        /// The instance is the key, so registering it again only replaces its parameter and it is
        /// started once.
        /// </summary>
        internal static void RegisterComponent(IPreviewForwarderThread instance, object parameter)
        {
            _registeredComponents[instance] = parameter;
        }

        internal static void StartSession()
        {
            // namespace specific register
            PreviewCreator.StartAccutransModule();

            if (!ALDCSupport.CALLFROMDESIGNCENTER)
            {
                ModelPreviewPanel.StartAccutransModule();
            }

            foreach (KeyValuePair<IPreviewForwarderThread, object> registeredcomponent in _registeredComponents)
            {
                registeredcomponent.Key.Start();
            }
        }

        internal static void StopSession()
        {
            // remove all requests
            ClearUrgentPreviewRequestQueues();
            ClearStandardPreviewRequestQueues();

            // send signal to threads
            foreach (KeyValuePair<IPreviewForwarderThread, object> registeredcomponent in _registeredComponents)
            {
                registeredcomponent.Key.RequestExit();
            }

            // wait for threads to stop
            foreach (KeyValuePair<IPreviewForwarderThread, object> registeredcomponent in _registeredComponents)
            {
                // Waiting begins only after every thread got its exit request, so they wind down
                // together; the modules are stopped only after all have finished.
                registeredcomponent.Key.BlockUntilFinished();
            }

            // stop tools
            // namespace specific stop
            PreviewCreator.StopAccutransModule();
            if (!ALDCSupport.CALLFROMDESIGNCENTER)
            {
                ModelPreviewPanel.StopAccutransModule();
            }
        }


        internal static void ClearUrgentPreviewRequestQueues()
        {
            foreach (KeyValuePair<IPreviewForwarderThread, object> registeredComponent in _registeredComponents)
            {
                registeredComponent.Key.ClearUrgentQueue();
            }

            PreviewCreator.ClearUrgentRequests();
        }

        internal static void ClearStandardPreviewRequestQueues()
        {
            foreach (KeyValuePair<IPreviewForwarderThread, object> registeredComponent in _registeredComponents)
            {
                registeredComponent.Key.ClearStandardQueue();
            }

            PreviewCreator.ClearStandardRequests();
        }


        /// <summary>
        /// After StopSession the registry is emptied, so a later StartSession starts no threads
        /// until they register again.
        /// </summary>
        internal static void KillSession()
        {
            StopSession();
            _registeredComponents.Clear();
        }

    }
}
