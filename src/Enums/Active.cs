/*
 * Names the integer codes for active (1) and deactivated (0) states.
 */
namespace GALREVAN.BaseService.Business.Enums
{
    public enum Active
    {
        isActive = 1,
        /// <summary>
        /// Zero makes deactivated the enum's default value.
        /// </summary>
        isDeactive = 0
    }
}
