/*
 * Serves document records and their stored files: metadata goes through the document repository,
 * file content through a file storage service, and each change raises an informational
 * notification. Each public method logs, calls the repository (and storage where files are
 * involved), and then calls the unit of work's SaveChangesAsync as its last step before returning
 * a success. Failed validation, failed storage uploads and lookups that find nothing come back as
 * a failed Result; any exception is logged and rethrown instead. Entities leave the service only
 * through MapToDto or MapToListDto, while NotifyAsync logs and swallows its own failures so they
 * never interrupt the main operation.
 */
using FileStorage.Core;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Application.DTOs.Notification;
using HRSystem.Application.Interfaces;
using HRSystem.Domain.Enums;
using Microsoft.Extensions.Logging;

namespace HRSystem.Application.Services;

public class DocumentService : IDocumentService
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IFileStorageService _fileStorageService;
    private readonly INotificationService _notificationService;
    private readonly ILogger<DocumentService> _logger;
    /// <summary>
    /// Used by every public method for the final SaveChangesAsync call.
    /// </summary>
    private readonly IUnitOfWork _unitOfWork;

    public DocumentService(
        IDocumentRepository documentRepository,
        IFileStorageService fileStorageService,
        INotificationService notificationService,
        ILogger<DocumentService> logger,
        IUnitOfWork unitOfWork)
    {
        _documentRepository = documentRepository;
        _fileStorageService = fileStorageService;
        _notificationService = notificationService;
        _logger = logger;
        _unitOfWork = unitOfWork;
    }

    public async Task<Result<DocumentDto>> GetByIdAsync(Guid id)
    {
        _logger.LogInformation("Getting document: {DocumentId}", id);
        
        try
        {
            // A null from the repository becomes a failed Result naming the id. A found document
            // is mapped with MapToDto, whose employee name depends on whether the Employee
            // navigation is populated.
            var document = await _documentRepository.GetByIdAsync(id);
            if (document == null)
            {
                return Result<DocumentDto>.Failure($"Document with ID {id} not found");
            }

            await _unitOfWork.SaveChangesAsync();
            
            return Result<DocumentDto>.Success(MapToDto(document));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting document: {DocumentId}", id);
            throw;
        }
    }

    public async Task<Result<PagedResult<DocumentListDto>>> GetPagedAsync(DocumentFilterDto filter)
    {
        _logger.LogInformation("Getting paged documents");
        
        try
        {
            // The repository applies the filter and paging itself; here only the items are
            // remapped.
            var result = await _documentRepository.GetPagedAsync(filter);
            var dtos = result.Items.Select(MapToListDto).ToList();
            
            // Total count, page and page size are carried over unchanged, so paging metadata still
            // describes the whole filtered set, not just this page.
            var paged = new PagedResult<DocumentListDto>(dtos, result.TotalCount, result.Page, result.PageSize);

            await _unitOfWork.SaveChangesAsync();
            
            return Result<PagedResult<DocumentListDto>>.Success(paged);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting paged documents");
            throw;
        }
    }

    public async Task<Result<List<DocumentListDto>>> GetByEmployeeAsync(Guid employeeId)
    {
        _logger.LogInformation("Getting documents for employee: {EmployeeId}", employeeId);
        
        try
        {
            var documents = await _documentRepository.GetByEmployeeAsync(employeeId);

            await _unitOfWork.SaveChangesAsync();
            
            return Result<List<DocumentListDto>>.Success(documents.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting documents for employee: {EmployeeId}", employeeId);
            throw;
        }
    }

    public async Task<Result<List<DocumentListDto>>> GetByCategoryAsync(DocumentCategory category)
    {
        _logger.LogInformation("Getting documents by category: {Category}", category);
        
        try
        {
            var documents = await _documentRepository.GetByCategoryAsync(category);

            await _unitOfWork.SaveChangesAsync();

            return Result<List<DocumentListDto>>.Success(documents.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting documents by category: {Category}", category);
            throw;
        }
    }

    public async Task<Result<List<DocumentListDto>>> GetCompanyDocumentsAsync()
    {
        _logger.LogInformation("Getting company documents");
        
        try
        {
            var documents = await _documentRepository.GetCompanyDocumentsAsync();

            await _unitOfWork.SaveChangesAsync();

            return Result<List<DocumentListDto>>.Success(documents.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting company documents");
            throw;
        }
    }

    public async Task<Result<List<DocumentListDto>>> SearchAsync(string searchTerm)
    {
        _logger.LogInformation("Searching documents: {SearchTerm}", searchTerm);
        
        try
        {
            // The fixed second argument caps the result at 20 documents, however many match the
            // term.
            var documents = await _documentRepository.SearchAsync(searchTerm, 20);

            await _unitOfWork.SaveChangesAsync();

            return Result<List<DocumentListDto>>.Success(documents.Select(MapToListDto).ToList());
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error searching documents");
            throw;
        }
    }

    /// <summary>
    /// Validation failures return before anything is stored. On success the order is: upload the
    /// file, build its URL, add the record, request a notification, then save. If storage reports a
    /// failed upload, the method returns before any record is added.
    /// </summary>
    public async Task<Result<DocumentDto>> UploadAsync(CreateDocumentDto dto, Stream fileStream, string fileName, string contentType)
    {
        _logger.LogInformation("Uploading document: {DocumentName}", dto.Name);
        
        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<DocumentDto>.Failure("Document name is required");

        // A null EmployeeId is accepted and leaves the document unattached to any employee, but an
        // explicit Guid.Empty is rejected.
        if (dto.EmployeeId.HasValue && dto.EmployeeId.Value == Guid.Empty)
            return Result<DocumentDto>.Failure("Employee ID cannot be empty");

        if (fileStream == null)
            return Result<DocumentDto>.Failure("File stream is required");

        try
        {
            // Generate unique file name
            var fileExtension = Path.GetExtension(fileName);
            // Example: an original name of "contract.pdf" becomes "documents/" plus a new Guid
            // plus ".pdf"; a name without an extension gives just "documents/" plus the Guid. The
            // random Guid keeps stored names apart even when two uploads share an original name,
            // which is kept separately in FileName.
            var storedFileName = $"documents/{Guid.NewGuid()}{fileExtension}";

            // Upload file to storage
            var uploadResult = await _fileStorageService.UploadFileAsync(storedFileName, fileStream, contentType);

            // Storage reports this failure through its result rather than an exception, so it is
            // turned into a failed Result here and no record is created.
            if (!uploadResult.Success)
            {
                return Result<DocumentDto>.Failure($"Failed to upload file: {uploadResult.ErrorMessage}");
            }

            var fileUrl = _fileStorageService.GetFileUrl(storedFileName);

            // Create document entity
            var document = new Domain.Entities.Document
            {
                Name = dto.Name,
                Description = dto.Description,
                FileName = fileName,
                StoredFileName = storedFileName,
                ContentType = contentType,
                FileSize = fileStream.Length,
                FileUrl = fileUrl,
                Category = dto.Category,
                EmployeeId = dto.EmployeeId,
                ExpiryDate = dto.ExpiryDate
            };

            // The record is added only after storage accepted the file, so each record created
            // here names a StoredFileName that was uploaded. FileSize above is read from
            // fileStream.Length after the upload.
            await _documentRepository.AddAsync(document);

            _logger.LogInformation("Document uploaded successfully: {DocumentId}", document.Id);

            // Trigger notification for document uploaded
            await NotifyAsync("Document Uploaded", $"Document '{document.Name}' has been uploaded.", 
                NotificationType.InfoAlert, document.Id, "Document");

            // NotifyAsync swallows its own exceptions, so a failed notification never prevents
            // this save.
            await _unitOfWork.SaveChangesAsync();

            return Result<DocumentDto>.Success(MapToDto(document));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error uploading document: {DocumentName}", dto.Name);
            throw;
        }
    }

    public async Task<Result<DocumentDto>> UpdateAsync(UpdateDocumentDto dto)
    {
        _logger.LogInformation("Updating document: {DocumentId}", dto.Id);
        
        // Both checks run before the lookup, so an empty id or blank name never reaches the
        // repository.
        if (dto.Id == Guid.Empty)
            return Result<DocumentDto>.Failure("Document ID cannot be empty");

        if (string.IsNullOrWhiteSpace(dto.Name))
            return Result<DocumentDto>.Failure("Document name is required");

        try
        {
            var document = await _documentRepository.GetByIdAsync(dto.Id);
            if (document == null)
            {
                return Result<DocumentDto>.Failure($"Document with ID {dto.Id} not found");
            }

            // These fields are overwritten with whatever the DTO holds, nulls included where the
            // DTO allows them. Status is the exception and is left alone when the DTO omits it.
            document.Name = dto.Name;
            document.Description = dto.Description;
            document.Category = dto.Category;
            document.EmployeeId = dto.EmployeeId;
            document.ExpiryDate = dto.ExpiryDate;
            document.IsActive = dto.IsActive;

            if (dto.Status.HasValue)
            {
                document.Status = dto.Status.Value;
            }

            await _documentRepository.UpdateAsync(document);

            _logger.LogInformation("Document updated successfully: {DocumentId}", dto.Id);

            // Trigger notification for document updated
            await NotifyAsync("Document Updated", $"Document '{document.Name}' has been updated.", 
                NotificationType.InfoAlert, document.Id, "Document");

            await _unitOfWork.SaveChangesAsync();

            return Result<DocumentDto>.Success(MapToDto(document));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating document: {DocumentId}", dto.Id);
            throw;
        }
    }

    public async Task<Result<bool>> DeleteAsync(Guid id)
    {
        _logger.LogInformation("Deleting document: {DocumentId}", id);
        
        if (id == Guid.Empty)
            return Result<bool>.Failure("Document ID cannot be empty");

        try
        {
            // The document is loaded first so that its StoredFileName and Name are known before
            // the record is removed. The storage file is deleted before the repository record. An
            // exception from either step is logged and rethrown.
            var document = await _documentRepository.GetByIdAsync(id);
            if (document == null)
            {
                return Result<bool>.Failure($"Document with ID {id} not found");
            }

            // Delete file from storage
            await _fileStorageService.DeleteFileAsync(document.StoredFileName);

            // Delete document record
            await _documentRepository.DeleteAsync(id);

            _logger.LogInformation("Document deleted successfully: {DocumentId}", id);

            // Trigger notification for document deleted
            await NotifyAsync("Document Deleted", $"Document '{document.Name}' has been deleted.", 
                NotificationType.InfoAlert);

            // The delete notification carries no related entity id or type, only the name captured
            // before deletion, since the record no longer exists.
            await _unitOfWork.SaveChangesAsync();

            return Result<bool>.Success(true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error deleting document: {DocumentId}", id);
            throw;
        }
    }

    public async Task<Result<(Stream Stream, string FileName, string ContentType)>> DownloadAsync(Guid id)
    {
        _logger.LogInformation("Downloading document: {DocumentId}", id);
        
        try
        {
            var document = await _documentRepository.GetByIdAsync(id);
            if (document == null)
            {
                return Result<(Stream, string, string)>.Failure($"Document with ID {id} not found");
            }

            // The storage stream goes to the caller inside the Result and is not disposed here, so
            // closing it is the caller's job. It is paired with the original FileName and
            // ContentType, not the Guid-based stored name.
            var fileStream = await _fileStorageService.DownloadFileAsync(document.StoredFileName);

            await _unitOfWork.SaveChangesAsync();

            return Result<(Stream, string, string)>.Success((fileStream, document.FileName, document.ContentType));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error downloading document: {DocumentId}", id);
            throw;
        }
    }

    public async Task<Result<DocumentDto>> UpdateStatusAsync(Guid id, DocumentStatus status)
    {
        _logger.LogInformation("Updating document status: {DocumentId} to {Status}", id, status);
        
        if (id == Guid.Empty)
            return Result<DocumentDto>.Failure("Document ID cannot be empty");

        try
        {
            var document = await _documentRepository.GetByIdAsync(id);
            if (document == null)
            {
                return Result<DocumentDto>.Failure($"Document with ID {id} not found");
            }

            // Unlike UpdateAsync, only Status changes here. Any DocumentStatus value is accepted,
            // with no check of the current status.
            document.Status = status;
            await _documentRepository.UpdateAsync(document);

            _logger.LogInformation("Document status updated: {DocumentId}", id);

            // Trigger notification for document status updated
            await NotifyAsync("Document Status Updated", $"Document '{document.Name}' status changed to {status}.", 
                NotificationType.InfoAlert, document.Id, "Document");

            await _unitOfWork.SaveChangesAsync();
            
            return Result<DocumentDto>.Success(MapToDto(document));
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error updating document status: {DocumentId}", id);
            throw;
        }
    }

    public async Task<Result<DocumentComplianceDto>> GetDocumentComplianceAsync(Guid employeeId)
    {
        _logger.LogInformation("Getting document compliance for employee: {EmployeeId}", employeeId);
        
        try
        {
            var documents = await _documentRepository.GetByEmployeeAsync(employeeId);
            var documentDtos = documents.Select(MapToListDto).ToList();

            // Counts come from the same list that is mapped below. Example: statuses Approved,
            // Approved, PendingReview, Expired and Expired give approved 2, pending 1, expired 2
            // and needReports 3. Documents in any other status appear in the list but in none of
            // the counts. An employee with no documents gets all zeros and an empty list.
            var approvedCount = documents.Count(d => d.Status == DocumentStatus.Approved);
            var pendingCount = documents.Count(d => d.Status == DocumentStatus.PendingReview);
            var expiredCount = documents.Count(d => d.Status == DocumentStatus.Expired);
            var needReportsCount = pendingCount + expiredCount;

            var compliance = new DocumentComplianceDto(
                approvedCount,
                pendingCount,
                expiredCount,
                needReportsCount,
                documentDtos);

            await _unitOfWork.SaveChangesAsync();

            return Result<DocumentComplianceDto>.Success(compliance);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting document compliance for employee: {EmployeeId}", employeeId);
            throw;
        }
    }

    /// <summary>
    /// Builds a notification DTO and hands it to the notification service. Any exception is logged
    /// with the title and not rethrown, so callers carry on as if it had succeeded. No caller in
    /// this class passes userId, so it always stays null here.
    /// </summary>
    private async Task NotifyAsync(string title, string message, NotificationType type, Guid? relatedEntityId = null, string? relatedEntityType = null, Guid? userId = null)
    {
        try
        {
            var createDto = new CreateNotificationDto(
                UserId: userId,
                Title: title,
                Message: message,
                Type: type,
                RelatedEntityType: relatedEntityType,
                RelatedEntityId: relatedEntityId
            );
            await _notificationService.CreateAsync(createDto);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to create notification: {Title}", title);
        }
    }

    /// <summary>
    /// Copies entity fields into the detail DTO and adds the names of the Category and Status enum
    /// values as strings. Employee?.FullName yields null when the document has no Employee loaded
    /// or attached.
    /// </summary>
    private static DocumentDto MapToDto(Domain.Entities.Document doc)
    {
        return new DocumentDto(
            doc.Id,
            doc.Name,
            doc.Description,
            doc.FileName,
            doc.ContentType,
            doc.FileSize,
            doc.FileUrl,
            doc.Category,
            doc.Category.ToString(),
            doc.Status,
            doc.Status.ToString(),
            doc.EmployeeId,
            doc.Employee?.FullName,
            doc.ExpiryDate,
            doc.IsActive,
            doc.CreatedAt,
            doc.CreatedBy,
            doc.UpdatedAt);
    }

    /// <summary>
    /// Same mapping as MapToDto but without Description, CreatedBy and UpdatedAt. Every
    /// list-returning method and the compliance list use this mapping.
    /// </summary>
    private static DocumentListDto MapToListDto(Domain.Entities.Document doc)
    {
        return new DocumentListDto(
            doc.Id,
            doc.Name,
            doc.FileName,
            doc.ContentType,
            doc.FileSize,
            doc.FileUrl,
            doc.Category,
            doc.Category.ToString(),
            doc.Status,
            doc.Status.ToString(),
            doc.EmployeeId,
            doc.Employee?.FullName,
            doc.ExpiryDate,
            doc.IsActive,
            doc.CreatedAt);
    }
}
