/*
 * Subclasses Resources.Resources in this namespace without adding any members.
 */
using C1.WPF.Input.Resources;

namespace C1.WPF.Input
{
    public class InputResources : Resources.Resources
    {

    }
}
