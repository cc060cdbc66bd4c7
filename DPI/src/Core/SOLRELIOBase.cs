using SOLRELIO.Localization;
using SOLRELIO.UI;

namespace SOLRELIO.Core
{
    /// <summary>
    /// Base class for all library objects, under the current name of <see cref="DPIBase"/>.
    /// </summary>
    public class SOLRELIOBase : DPIBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SOLRELIOBase"/> class.
        /// </summary>
        public SOLRELIOBase()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SOLRELIOBase"/> class.
        /// </summary>
        /// <param name="unityContainer">Unity container instance.</param>
        /// <param name="resourceProvider">Resource provider instance.</param>
        public SOLRELIOBase(IDPIContainer unityContainer, IResourceProvider resourceProvider)
            : base(unityContainer, resourceProvider)
        {
        }
    }
}
