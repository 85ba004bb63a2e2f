using GALREVAN.BaseService.Business.Sequence.Models;
using Entities = GALREVAN.BaseService.Entities;

namespace GALREVAN.BaseService.Business.Sequence
{
    /// <summary>
    /// Finds sequences and produces next numbers per application.
    /// </summary>
    public interface ISequenceService
    {
        Task<Entities.Sequence> FindAsync(Guid applicationId, Guid id);
        /// <summary>
        /// Overload by code; it differs from the id overload only in parameter type.
        /// </summary>
        Task<Entities.Sequence> FindAsync(Guid applicationId, string code);
        Task<NextSequenceModel> GetNextSequenceById(Guid applicationId, Guid id);
        /// <summary>
        /// isUpdateNumberNext is nullable and defaults to true.
        /// </summary>
        Task<NextSequenceModel> GetNextSequenceByCode(Guid applicationId, string code, bool? isUpdateNumberNext = true);
        /// <summary>
        /// The only synchronous member; it takes an explicit number.
        /// </summary>
        NextSequenceModel GetSequenceByNumber(Guid applicationId, string code, int number);
        Task<SequenceCreatedResponseModel> SaveAsync(Guid appId, Entities.Sequence model, bool isGetNextSequence);
        Task<SequenceCreatedResponseModel> SaveAsync(Guid appId, Entities.Sequence model);
    }
}
