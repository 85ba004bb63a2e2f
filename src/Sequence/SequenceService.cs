/*
 * Keeps numbered document sequences per application in BaseServiceDbContext and caches lookups
 * through ICacheService. FindAsync reads through the cache without tracking. GetNextSequenceById,
 * and GetNextSequenceByCode when asked, lock the row in a transaction and read it tracked. They
 * then format prefix, zero-padded counter and suffix, add NumberIncrement to the stored counter,
 * save, commit and clear the cache. SaveAsync inserts or overwrites a whole sequence and
 * PatchUpdateAsync applies only supplied fields. Both find rows through FindAsync, attach them
 * with Update, save, and then clear the id and master cache keys.
 */
using Microsoft.EntityFrameworkCore;
using GALREVAN.BaseService.Business.Sequence.Models;
using GALREVAN.BaseService.DB;
using GALREVAN.BaseService.Entities;
using GALREVAN.Framework.Cache;
using GALREVAN.Framework.Common;

namespace GALREVAN.BaseService.Business.Sequence
{
    public class SequenceService : ISequenceService
    {
        /// <summary>
        /// Every cache key starts with this prefix: "sequence-{id}" for id lookups,
        /// "sequence-{appId}-{code}" for code lookups and "sequence-*" as the master key.
        /// </summary>
        private const string CachePrefix = "sequence-";
        /// <summary>
        /// One context per scope, shared by all methods here; entities read with tracking stay
        /// attached for the rest of the scope.
        /// </summary>
        private readonly BaseServiceDbContext _dataContext;
        private readonly ICacheService _cacheService;
        public SequenceService(BaseServiceDbContext dataContext, ICacheService cacheService)
        {
            _dataContext = dataContext;
            _cacheService = cacheService;
        }

        #region List Functions
        // List Functions

        public virtual async Task<GALREVAN.BaseService.Entities.Sequence?> FindAsync(Guid applicationId, Guid id)
        {
            var cacheKey = BuildCacheKey(id);

            var sequence = await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                // AsNoTracking keeps the returned entity detached from this context, which is why
                // SaveAsync and PatchUpdateAsync call Update to attach it.
                return await _dataContext.Sequences
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Id == id);
            });
            // The id key carries no application id, so a row cached for one application could be
            // served to a call from another; this check returns null in that case and for a
            // missing row.
            if (sequence == null || sequence.ApplicationId != applicationId)
            {
                return null;
            }
            return sequence;
        }
        public virtual async Task<GALREVAN.BaseService.Entities.Sequence?> FindAsync(Guid applicationId, string code)
        {
            // The code key includes the application id, so the same code is cached separately for
            // each application.
            var cacheKey = BuildCacheKey(applicationId, code);

            return await _cacheService.GetOrCreate(cacheKey, async () =>
            {
                return await _dataContext.Sequences
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.ApplicationId == applicationId && x.Code == code);
            });
        }

        /// <summary>
        /// Lấy số chứng từ kế tiếp
        /// </summary>
        public virtual async Task<NextSequenceModel?> GetNextSequenceById(Guid applicationId, Guid id)
        {
            var res = new NextSequenceModel();

            using var transaction = _dataContext.Database.BeginTransaction();
            // The row is locked before it is read, so a concurrent call waits until this one has
            // stored the next counter and then reads that.
            await _dataContext.Sequences.Where(s => s.Id == id && s.ApplicationId == applicationId).ExecuteUpdateAsync(s => s.SetProperty(x => x.NumberNext, x => x.NumberNext));
            // This read goes to the database with tracking and skips the cache, so under the lock
            // it sees the current counter.
            var sequence = _dataContext.Sequences.Where(s => s.Id == id && s.ApplicationId == applicationId).FirstOrDefault();
            // Returning here leaves the transaction uncommitted; the using declaration disposes
            // it, which rolls it back and releases the lock.
            if (sequence == null)
            {
                return null;
            }

            // The value uses the counter before it advances: Prefix "INV-", NumberNext 42, Padding
            // 5 and Suffix "/A" give "INV-00042/A". PadLeft never truncates, so Padding 2 with 123
            // gives "123", and a null Prefix adds nothing.
            res.Value = $"{sequence.Prefix}{sequence.NumberNext.ToString().PadLeft(sequence.Padding, '0')}" + ((!string.IsNullOrEmpty(sequence.Suffix)) ? sequence.Suffix : "");
            res.Code = sequence.Code;
            // With NumberIncrement 1 the stored counter goes from 42 to 43, the number the next
            // call issues; an increment of 0 would hand out the same value each time.
            sequence.NumberNext += sequence.NumberIncrement;
            _dataContext.Sequences.Update(sequence);
            await _dataContext.SaveChangesAsync();
            // Committing releases the row lock only after the new counter has been saved.
            transaction.Commit();
            this.InvalidCache(sequence.Id);
            return res;
        }

        /// <summary>
        /// Lấy số chứng từ kế tiếp
        /// </summary>
        public virtual async Task<NextSequenceModel?> GetNextSequenceByCode(Guid applicationId, string code, bool? isUpdateNumberNext = true)
        {
            var res = new NextSequenceModel();

            using var transaction = _dataContext.Database.BeginTransaction();
            // As in GetNextSequenceById, the row is locked before it is read.
            await _dataContext.Sequences.Where(s => s.Code == code && s.ApplicationId == applicationId).ExecuteUpdateAsync(s => s.SetProperty(x => x.NumberNext, x => x.NumberNext));
            var sequence = _dataContext.Sequences.Where(s => s.Code == code && s.ApplicationId == applicationId).FirstOrDefault();
            if (sequence == null)
            {
                return null;
            }

            res.Value = $"{sequence.Prefix}{sequence.NumberNext.ToString().PadLeft(sequence.Padding, '0')}" + ((!string.IsNullOrEmpty(sequence.Suffix)) ? sequence.Suffix : "");
            res.Code = sequence.Code;
            // The counter moves on only when this flag is true and the change is stored.
            if (isUpdateNumberNext == true)
            {
                sequence.NumberNext += sequence.NumberIncrement;
                _dataContext.Sequences.Update(sequence);
                await _dataContext.SaveChangesAsync();
                transaction.Commit();
                // Clears the id key and, through "sequence-*", every other sequence key.
                this.InvalidCache(sequence.Id);
            }

            // When the flag is false or null the value is still returned, but the transaction is
            // disposed without commit, so the next call issues the same number.
            return res;
        }

        /// <summary>
        /// Reads the row directly, with no transaction, lock or cache; number 7 with Prefix "PO"
        /// and Padding 3 gives "PO007".
        /// </summary>
        public NextSequenceModel GetSequenceByNumber(Guid applicationId, string code, int number)
        {
            var res = new NextSequenceModel();

            var sequence = _dataContext.Sequences.Where(s => s.Code == code && s.ApplicationId == applicationId).FirstOrDefault();
            if (sequence == null)
            {
                // Null when no sequence in the application has this code.
                return null;
            }

            res.Value = $"{sequence.Prefix}{number.ToString().PadLeft(sequence.Padding, '0')}" + ((!string.IsNullOrEmpty(sequence.Suffix)) ? sequence.Suffix : "");
            res.Code = sequence.Code;

            return res;
        }

        #endregion

        #region Cấu hình hóa đơn
        /// <summary>
        /// Create sequence.
        /// </summary>
        public virtual async Task<SequenceCreatedResponseModel?> SaveAsync(Guid appId, GALREVAN.BaseService.Entities.Sequence model, bool isGetNextSequence)
        {
            var res = await SaveAsync(appId, model);
            if (isGetNextSequence && res != null)
            {
                // This issues a real number and advances the stored counter while res keeps the
                // saved NumberNext: saving NumberNext 1 with increment 1 returns the Value for 1,
                // res.NumberNext 1 and a stored counter of 2.
                var nextSequence = await GetNextSequenceById(appId, res.Id);
                res.Value = nextSequence?.Value;
            }
            return res;
        }
        public virtual async Task<SequenceCreatedResponseModel?> SaveAsync(Guid appId, GALREVAN.BaseService.Entities.Sequence model)
        {
            // An empty id gets a fresh Guid, which FindAsync will not find, so such a model takes
            // the insert path.
            if (model.Id == Guid.Empty)
            {
                model.Id = Guid.NewGuid();
            }
            // The lookup goes through the cache and is limited to appId, so an id stored under
            // another application is not found here.
            var sequence = await FindAsync(appId, model.Id);
            if (sequence == null)
            {
                // Only a new record takes the caller's application id; on update the other fields
                // are copied.
                model.CreatedOnDate = DateTime.Now;
                model.LastModifiedOnDate = DateTime.Now;
                model.ApplicationId = appId;
                await _dataContext.Sequences.AddAsync(model);
            }
            else
            {
                // ApplicationId and CreatedOnDate keep their stored values; every other listed
                // field is overwritten, including with null.
                sequence.LastModifiedOnDate = DateTime.Now;
                sequence.Code = model.Code;
                sequence.Name = model.Name;
                sequence.Prefix = model.Prefix;
                sequence.NumberNext = model.NumberNext;
                sequence.Implementation = model.Implementation;
                sequence.IsActive = model.IsActive;
                sequence.Suffix = model.Suffix;
                sequence.NumberIncrement = model.NumberIncrement;
                sequence.Padding = model.Padding;
                // The entity came from FindAsync untracked, so Update attaches it and marks every
                // column as modified.
                _dataContext.Sequences.Update(sequence);
            }
            await _dataContext.SaveChangesAsync();

            this.InvalidCache(model.Id);

            // The response is mapped from the caller's model, whose fields were all stored.
            return AutoMapperUtils.GetMapper<GALREVAN.BaseService.Entities.Sequence, SequenceCreatedResponseModel>().Map<GALREVAN.BaseService.Entities.Sequence, SequenceCreatedResponseModel>(model);
        }

        /// <summary>
        /// Update sequence.
        /// </summary>
        public virtual async Task<GALREVAN.BaseService.Entities.Sequence?> PatchUpdateAsync(Guid applicationId, SequenceUpdateRequestModel patchRequestModel, Guid actorId)
        {
            // Returns null when the id is not found in the application, because the batch skips
            // it.
            return (await PatchUpdateAsync(applicationId, new[] { patchRequestModel }, actorId)).FirstOrDefault();
        }

        public virtual async Task<IEnumerable<GALREVAN.BaseService.Entities.Sequence>> PatchUpdateAsync(Guid applicationId, IEnumerable<SequenceUpdateRequestModel> patchRequestModels, Guid actorId)
        {
            var res = new List<GALREVAN.BaseService.Entities.Sequence>();
            foreach (var model in patchRequestModels)
            {
                // Ids that are missing or that belong to another application are skipped without
                // error.
                var sequence = await FindAsync(applicationId, model.Id);
                if (sequence == null)
                {
                    continue;
                }

                // A blank or whitespace string means keep, so a patch cannot set Prefix or Suffix
                // to empty.
                if (!string.IsNullOrWhiteSpace(model.Code))
                {
                    sequence.Code = model.Code;
                }
                if (!string.IsNullOrWhiteSpace(model.Name))
                {
                    sequence.Name = model.Name;
                }
                if (!string.IsNullOrWhiteSpace(model.Implementation))
                {
                    sequence.Implementation = model.Implementation;
                }
                if (!string.IsNullOrWhiteSpace(model.Prefix))
                {
                    sequence.Prefix = model.Prefix;
                }
                if (!string.IsNullOrWhiteSpace(model.Suffix))
                {
                    sequence.Suffix = model.Suffix;
                }
                // Nullable values are applied whenever present, so 0 or false is written, while
                // null keeps the stored value.
                if (model.IsActive != null)
                {
                    sequence.IsActive = (bool)model.IsActive;
                }
                if (model.NumberNext != null)
                {
                    sequence.NumberNext = (int)model.NumberNext;
                }
                if (model.NumberIncrement != null)
                {
                    sequence.NumberIncrement = (int)model.NumberIncrement;
                }
                if (model.Padding != null)
                {
                    sequence.Padding = (int)model.Padding;
                }

                sequence.LastModifiedByUserId = actorId;
                sequence.LastModifiedOnDate = DateTime.UtcNow;
                // Attaches the untracked entity with all columns marked modified, not only the
                // patched ones.
                _dataContext.Update(sequence);
                res.Add(sequence);
            }
           
            // A single SaveChangesAsync writes every matched sequence together.
            await _dataContext.SaveChangesAsync();
            // The cache is cleared after the save, so a read in between cannot cache the old row.
            foreach (var sequence in res)
            {
                this.InvalidCache(sequence.Id);
            }

            return res;
        }
        #endregion
        /// <summary>
        /// Removes the id key and the master key; the key built from appId and code is not removed
        /// here by name.
        /// </summary>
        private void InvalidCache(Guid id)
        {
            var cacheKey = BuildCacheKey(id);
            var masterKey = BuildCacheMasterKey();

            _cacheService.Remove(cacheKey);
            _cacheService.Remove(masterKey);
        }

        /// <summary>
        /// The Guid's default ToString form follows the prefix, as in "sequence-" plus the
        /// 36-character hyphenated id.
        /// </summary>
        private static string BuildCacheKey(Guid id)
        {
            return CachePrefix + id.ToString();
        }
        private static string BuildCacheKey(Guid appId, string code)
        {
            return CachePrefix + appId.ToString() + "-" + code;
        }
        private static string BuildCacheMasterKey()
        {
            return CachePrefix + "*";
        }
    }
}
