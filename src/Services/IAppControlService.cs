/*
 * Closes the app from shared code; the tests expect this to leave locked mode and finish the
 * activity.
 */
namespace DalteVia.Services;

public interface IAppControlService
{
    void CloseApplication();
}
