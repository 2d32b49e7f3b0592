// Stand-in for the namespace PelraDexValidator.PWV of the PelraDexValidator assembly (not available):
// DeviceHandler.cs imports it and uses nothing from it. A namespace without types does not reach
// another assembly, so it is declared here, in the program.
namespace PelraDexValidator.PWV
{
}
