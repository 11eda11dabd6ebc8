/*
 * Declares the asynchronous calls the view models make to reach server data. These cover sign-in,
 * list loading, and two generic create and update calls that take an endpoint or URL and return a
 * string. They also cover typed get, create, update, add and delete calls for each model. Typed
 * reads return sequences of models. Typed writes return a bare Task, so a caller learns of a
 * failure only through an exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using TorsaTo.Models;

namespace TorsaTo.Services
{
    /// <summary>
    /// The data store as the view models reach it (BaseViewModel.ZendeRexDataStore).
    /// </summary>
    public interface IZendeRexDataStore
    {
        Task<bool> Authenticate(Credentials credentials);
        Task<bool> Authenticate(Credentials credentials, string database);
        /// <summary>
        /// Returns void rather than a Task, so a caller cannot await it or see its failure through
        /// a task.
        /// </summary>
        void PopulateLists();
        /// <summary>
        /// Both generic calls give back a string instead of a model and name their target as text:
        /// an endpoint for create, a URL for update.
        /// </summary>
        Task<string> CreateRemoteObjectAsync(string EndPoint, object objectToCreate);
        Task<string> UpdateRemoteObjectAsync(string url, object objectToUpdate);
        Task<IEnumerable<Client>> GetRemoteClientsAsync();
        Task CreateClientAsync(Client client);
        Task UpdateClientAsync(Client client);
        Task<IEnumerable<JobCard>> GetRemoteJobCardsAsync();
        Task CreateJobCardAsync(JobCard jobCard);
        Task UpdateJobCardAsync(JobCard jobCard);
        Task CreateJobCardTimeLogAsync(JobCardTimeLog jobCardTimeLog);
        Task UpdateJobCardTimeLogAsync(JobCardTimeLog jobCardTimeLog);
        Task CreateTeamEmployeeAsync(TeamEmployee teamEmployee);
        Task DeleteTeamEmployeeAsync(TeamEmployee teamEmployee);
        Task<IEnumerable<JobCardChecklist>> GetRemoteJobCardChecklistsByJobCardAsync(Guid id);
        Task CreateJobCardChecklistAsync(JobCardChecklist jobCardChecklist);
        Task UpdateJobCardChecklistAsync(JobCardChecklist jobCardChecklist);
        Task CreateJobCardChecklistItemAsync(JobCardChecklistItem jobCardChecklistItem);
        Task UpdateJobCardChecklistItemAsync(JobCardChecklistItem jobCardChecklistItem);
        /// <summary>
        /// Unlike the other writes, the signature add takes a separate Guid besides the signature,
        /// which itself carries a JobCard id.
        /// </summary>
        Task AddJobCardSignatureAsync(Guid oid, JobCardSignature jobCardSignature);
        Task UpdateJobCardSignatureAsync(JobCardSignature jobCardSignature);
        Task DeleteJobCardSignatureAsync(JobCardSignature jobCardSignature);
        Task<IEnumerable<JobCardItem>> GetRemoteJobCardItemsByJobCardAsync(Guid id);
        /// <summary>
        /// Job card items, images and notes use Add for new rows, where most other models use
        /// Create.
        /// </summary>
        Task AddJobCardItemAsync(JobCardItem jobCardItem);
        Task UpdateJobCardItemAsync(JobCardItem jobCardItem);
        Task AddJobCardImageAsync(JobCardImage jobCardImage);
        Task UpdateJobCardImageAsync(JobCardImage jobCardImage);
        Task<IEnumerable<JobCardNote>> GetRemoteJobCardNotesAsync();
        Task AddNoteAsync(JobCardNote jobCardNote);
        Task UpdateNoteAsync(JobCardNote jobCardNote);
        Task CreateJobCardEquipmentAsync(JobCardEquipment jobCardEquipment);
        Task UpdateJobCardEquipmentAsync(JobCardEquipment jobCardEquipment);
        Task<IEnumerable<Equipment>> GetRemoteEquipmentAsync();
        Task CreateEquipmentAsync(Equipment equipment);
        Task UpdateEquipmentAsync(Equipment equipment);
        /// <summary>
        /// StockTakeViewModel passes this as the fetch function for its "stockTakes" cache key. It
        /// orders the result newest first and, on a null result, clears that key.
        /// </summary>
        Task<IEnumerable<StockTake>> GetRemoteStockTakesAsync();
        /// <summary>
        /// StockTakeViewModel calls create and update after writing its local cache, with a
        /// StockTake mapped from a StockTakeDetailViewModel. Completing a stock take goes through
        /// the update with InProgress set to false.
        /// </summary>
        Task CreateStockTakeAsync(StockTake stockTake);
        Task UpdateStockTakeAsync(StockTake stockTake);
        Task<IEnumerable<StockTakeItem>> GetRemoteStockTakeItemsAsync();
        Task CreateStockTakeItemAsync(StockTakeItem stockTakeItem);
        Task UpdateStockTakeItemAsync(StockTakeItem stockTakeItem);
        Task<IEnumerable<MassInventoryMovement>> GetRemoteMassInventoryMovementsAsync();
        Task CreateMassInventoryMovementAsync(MassInventoryMovement massInventoryMovement);
        Task UpdateMassInventoryMovementAsync(MassInventoryMovement massInventoryMovement);
        Task<IEnumerable<MassInventoryMovementItem>> GetRemoteMassInventoryMovementItemsAsync();
        Task CreateMassInventoryMovementItemAsync(MassInventoryMovementItem massInventoryMovementItem);
        Task UpdateMassInventoryMovementItemAsync(MassInventoryMovementItem massInventoryMovementItem);
    }
}
