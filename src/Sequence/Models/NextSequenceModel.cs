/*
 * Carries a sequence's code and one number formatted by SequenceService.
 */
namespace GALREVAN.BaseService.Business.Sequence.Models
{
    public class NextSequenceModel
    {
        public string Code { get; set; }
        public string Value { get; set; }
    }
}
