using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Telvonex.OptimizerCommon.Util
{
    [Localizable(false)]
    internal class OptimizerCommonResource
    {
        private readonly ResourceManager resourceManager;

        public OptimizerCommonResource(string relativeResourceName)
        {
            var matchingResources = Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(r => r.Contains(relativeResourceName));

            if (matchingResources.Count() != 1)
            {
                throw new Exception($"Cannot find (exact) resource using \"{relativeResourceName}\" from available resources:\n{string.Join("\n", Assembly.GetExecutingAssembly().GetManifestResourceNames())}");
            }

            string resourceName = matchingResources.First().Replace(".resources", string.Empty);
            resourceManager = new ResourceManager(resourceName, typeof(OptimizerCommonResource).Assembly);
        }

        public Image GetImage(string name)
        {
            return (Image)resourceManager.GetObject(name);
        }
    }
}
