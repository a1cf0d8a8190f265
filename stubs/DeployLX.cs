// Stand-in for the DeployLX Licensing v5 library, which is not served here. It declares only the
// namespace that CreateProjectWindow imports; nothing in the code calls into it.
namespace DeployLX.Licensing.v5
{
}
