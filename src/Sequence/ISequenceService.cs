using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Entities;
namespace GALREVAN.BaseService.Business.Sequence
{
    /// <summary>
    /// Reads, issues and updates numbered document sequences, always scoped to one application id.
    /// Finds sequences and produces next numbers per application.
    /// </summary>
    public interface ISequenceService
    {
        Task<GALREVAN.BaseService.Entities.Sequence?> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Overload by code; it differs from the id overload only in parameter type.
        /// </summary>
        Task<GALREVAN.BaseService.Entities.Sequence?> FindAsync(Guid applicationId, string code);
        Task<NextSequenceModel?> GetNextSequenceById(Guid applicationId, Guid id);
        /// <summary>
        /// When isUpdateNumberNext is not true, the value is built but the stored counter is left
        /// as it is.
        /// isUpdateNumberNext is nullable and defaults to true.
        /// </summary>
        Task<NextSequenceModel?> GetNextSequenceByCode(Guid applicationId, string code, bool? isUpdateNumberNext = true);
        /// <summary>
        /// Formats a given number with the sequence's prefix, padding and suffix; the stored
        /// counter is never changed.
        /// The only synchronous member; it takes an explicit number.
        /// </summary>
        NextSequenceModel GetSequenceByNumber(Guid applicationId, string code, int number);
        Task<SequenceCreatedResponseModel?> SaveAsync(Guid applicationId, GALREVAN.BaseService.Entities.Sequence model, bool isGetNextSequence);
        Task<SequenceCreatedResponseModel?> SaveAsync(Guid applicationId, GALREVAN.BaseService.Entities.Sequence model);
        Task<GALREVAN.BaseService.Entities.Sequence?> PatchUpdateAsync(Guid applicationId, SequenceUpdateRequestModel patchRequestModel, Guid actorId);
        Task<IEnumerable<GALREVAN.BaseService.Entities.Sequence>> PatchUpdateAsync(Guid applicationId, IEnumerable<SequenceUpdateRequestModel> patchRequestModels, Guid actorId);
    }
}
