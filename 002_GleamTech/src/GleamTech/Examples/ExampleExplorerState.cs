using System;
using System.Collections.Generic;
using GleamTech.AspNet.UI;

namespace GleamTech.Examples
{
    /// <summary>
    /// The state of an example explorer: the source files its handler may read.
    /// </summary>
    public class ExampleExplorerState : ComponentState
    {
        public HashSet<string> AllowedFiles { get; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }
}
