/*
 * Holds one issued sequence: its Code and formatted text Value.
 */
namespace GALREVAN.BaseService.Business
{
    public class NextSequenceModel
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }
}
