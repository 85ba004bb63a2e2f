/*
 * Issues formatted document numbers from per-application sequence rows and saves sequence
 * definitions. Each lookup opens a transaction, locks the matching row with a no-op update, reads
 * it, adds NumberIncrement to NumberNext, builds prefix plus zero-padded number plus suffix,
 * stores the new counter and commits. SaveAsync inserts models that have an empty Id and then
 * clears cache entries for the sequence; the number lookups read the database directly and do not
 * use the cache.
 */
using System;
using System.Threading.Tasks;
using GALREVAN.BaseService.DB;
using GALREVAN.Framework.Cache;
using GALREVAN.BaseService.Entities;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace GALREVAN.BaseService.Business
{
    public interface ISequenceService
    {
        Task<NextSequenceModel> GetNextSequenceById(Guid applicationId, Guid id);
        Task<NextSequenceModel> GetNextSequenceByCode(Guid applicationId, string code);
        Task<Entities.Sequence> SaveAsync(Guid appId, Entities.Sequence model);
    }

    public class SequenceService : ISequenceService
    {
        private const string CachePrefix = "sequence-";
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;

        public SequenceService(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        /// <summary>
        /// Requests next number for provided document type
        /// </summary>
        public virtual async Task<NextSequenceModel> GetNextSequenceById(Guid applicationId, Guid id)
        {
            var result = new NextSequenceModel();

            // If the transaction is disposed without reaching Commit, for example when the
            // not-found exception is thrown, the lock and any change are rolled back.
            using var transaction = _dataContext.Database.BeginTransaction();
            // The row is locked before it is read, so a concurrent call waits until this one has
            // stored its number and then reads that.
            await _dataContext.Sequences.Where(s => s.Id == id && s.ApplicationId == applicationId).ExecuteUpdateAsync(s => s.SetProperty(x => x.NumberNext, x => x.NumberNext));
            var sequence = _dataContext.Sequences
                .Where(s => s.Id == id && s.ApplicationId == applicationId)
                .FirstOrDefault();
            // A missing row, or a row that belongs to another application, ends here with
            // ArgumentException.
            if (sequence == null)
            {
                throw new ArgumentException("Entities.Sequence not found");
            }

            // NumberNext ends up holding the last number issued: with NumberNext 41 and
            // NumberIncrement 1, the number 42 is returned and stored.
            var nextSequence = sequence.NumberNext + sequence.NumberIncrement;
            // With prefix "INV-", Padding 5 and no suffix, 42 becomes "INV-00042"; PadLeft never
            // truncates, so 123456 keeps all six digits.
            result.Value = sequence.Prefix + nextSequence.ToString().PadLeft(sequence.Padding, '0') + (!string.IsNullOrEmpty(sequence.Suffix) ? sequence.Suffix : "");
            result.Code = sequence.Code;

            // Saving before Commit keeps the row locked until the new counter is stored.
            sequence.NumberNext = nextSequence;
            _dataContext.Sequences.Update(sequence);
            await _dataContext.SaveChangesAsync();
            transaction.Commit();

            return result;
        }

        public virtual async Task<NextSequenceModel> GetNextSequenceByCode(Guid applicationId, string code)
        {
            var result = new NextSequenceModel();

            using var transaction = _dataContext.Database.BeginTransaction();
            // The no-op update locks every row of the application that has this code, not only the
            // row that is used below.
            await _dataContext.Sequences.Where(s => s.Code == code && s.ApplicationId == applicationId).ExecuteUpdateAsync(s => s.SetProperty(x => x.NumberNext, x => x.NumberNext));
            // If several sequences of the application share a code, the first match is used.
            var sequence = _dataContext.Sequences
                .Where(s => s.Code == code && s.ApplicationId == applicationId)
                .FirstOrDefault();
            if (sequence == null)
            {
                throw new ArgumentException("Entities.Sequence not found");
            }

            var nextSequence = sequence.NumberNext + sequence.NumberIncrement;
            result.Value = sequence.Prefix + nextSequence.ToString().PadLeft(sequence.Padding, '0') + (!string.IsNullOrEmpty(sequence.Suffix) ? sequence.Suffix : "");
            result.Code = sequence.Code;

            sequence.NumberNext = nextSequence;
            _dataContext.Sequences.Update(sequence);
            await _dataContext.SaveChangesAsync();
            transaction.Commit();

            return result;
        }

        /// <summary>
        /// Only a model with an empty Id gets creation and modification times and appId before it
        /// is added; for any other model, SaveChangesAsync writes only what the context already
        /// tracks.
        /// </summary>
        public virtual async Task<Entities.Sequence> SaveAsync(Guid appId, Entities.Sequence model)
        {
            if (model.Id == Guid.Empty)
            {
                model.CreatedOnDate = DateTime.Now;
                model.LastModifiedOnDate = DateTime.Now;
                model.ApplicationId = appId;
                await _dataContext.Sequences.AddAsync(model);
            }

            await _dataContext.SaveChangesAsync();
            // The cache is cleared only after the save returns, because a failing SaveChangesAsync
            // throws before this line.
            InvalidCache(model.Id);

            return model;
        }

        /// <summary>
        /// Removes both the per-Id key, which is "sequence-" followed by the Guid text, and the
        /// master key "sequence-*".
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var key = BuildCacheKey(id);
            var masterKey = BuildCacheMasterKey();

            _cacheService.Remove(key);
            _cacheService.Remove(masterKey);
        }

        private string BuildCacheKey(Guid id)
        {
            return CachePrefix + id.ToString();
        }

        private string BuildCacheMasterKey()
        {
            return CachePrefix + "*";
        }
    }
}
