/*
 * Declares a public view model with only a parameterless constructor and no state.
 */
using Nortaza.Documents;
using Nortaza.Gateway;
using Nortaza.Gateway.EnOcean.BacNet;

namespace EnOceanBacNetTool.ViewModels
{
    public class ChannelInterpreterVM
    {
        public ChannelInterpreterVM()
        {

        }
    }
}
