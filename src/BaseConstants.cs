/*
 * Declares the module name constant for the base service.
 */
namespace GALREVAN.BaseService.Business
{
    public class BaseConstants
    {
        public const string BaseServiceModuleName = "BaseService";
    }
}
