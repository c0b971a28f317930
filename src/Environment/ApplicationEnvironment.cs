/*
 * Application start and stop hooks; both bodies are empty, so calling them has no effect.
 */
using System;

namespace ObjectBrowser.Environment
{
    static class ApplicationEnvironment
    {
        static internal void StartApplication()
        {
        }

        static internal void StopApplication()
        {

        }
    }
}
