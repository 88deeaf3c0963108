/*
 * A document an app had open, marked running or not.
 */
using System;

namespace AppLauncher
{
    [Serializable]
    public class DocumentPath
    {
        public string Path { get; set; }
        public Status Status { get; set; }
    }
}
