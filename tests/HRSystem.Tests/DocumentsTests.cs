/*
 * Exercises document and file uploads over HTTP with multipart forms built by Form. Form puts the
 * bytes in a part named file, with its file name and media type, and adds each extra pair as a
 * text field. Document tests upload, filter the list, download and delete. File tests post to the
 * files routes, which answer with a stored name under a folder and a URL that is read here as a
 * local file path. Each test uses its own tenant, and ErrorAsync checks the status and returns the
 * error message.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using HRSystem.Api.Controllers;
using HRSystem.Application.Common;
using HRSystem.Application.DTOs;
using HRSystem.Domain.Enums;
using HRSystem.Tests.Support;

namespace HRSystem.Tests;

/// <summary>
/// Documents are uploaded as multipart forms, listed, and downloaded with their bytes, name and
/// type intact; plain files are stored and answered with their URL. Missing files and fields,
/// bad folders, non-images as profile pictures and unknown ids are refused.
/// </summary>
public class DocumentsTests : IClassFixture<ApiFactory>
{
    private const string AdminEmail = "admin@docs.test";
    private const string AdminPassword = "Admin#12345";

    private readonly ApiFactory _api;

    public DocumentsTests(ApiFactory api) => _api = api;

    [Fact]
    public async Task Document_is_uploaded_listed_and_downloaded_intact()
    {
        var client = await ClientAsync("Docs");
        // 3000 bytes where byte i is i*7 mod 256 (0, 7, 14, and at i = 37 it wraps to 3), so any
        // truncation or reordering on download shows up.
        var bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7 % 256)).ToArray();

        // The file name has a non-ASCII character to check that it survives both storage and the
        // download header; the expiry arrives as text and must be parsed to a date.
        var upload = await client.PostAsync("api/documents/upload", Form(bytes, "Contrat signé.pdf", "application/pdf",
            ("name", "Signed contract"), ("category", "Contract"), ("description", "Scan"), ("expiryDate", "2031-01-31")));
        upload.EnsureSuccessStatusCode();
        var document = (await upload.Content.ReadFromJsonAsync<DocumentDto>())!;
        Assert.Equal(("Signed contract", "Contrat signé.pdf", "application/pdf", 3000L, DocumentCategory.Contract, new DateOnly(2031, 1, 31)),
            (document.Name, document.FileName, document.ContentType, document.FileSize, document.Category, document.ExpiryDate));

        // The category filter is sent as the enum's integer value, and the extension filter is
        // sent without a dot.
        var listed = await client.GetFromJsonAsync<PagedResult<DocumentListDto>>(
            $"api/documents?page=1&pageSize=20&category={(int)DocumentCategory.Contract}&fileExtension=pdf");
        Assert.Equal(document.Id, Assert.Single(listed!.Items).Id);

        var download = await client.GetAsync($"api/documents/{document.Id}/download");
        download.EnsureSuccessStatusCode();
        Assert.Equal(bytes, await download.Content.ReadAsByteArrayAsync());
        Assert.Equal("application/pdf", download.Content.Headers.ContentType!.MediaType);
        var disposition = download.Content.Headers.ContentDisposition!;
        // FileNameStar holds the encoded form used for non-ASCII names; the plain FileName is used
        // when that is absent.
        Assert.Equal("Contrat signé.pdf", disposition.FileNameStar ?? disposition.FileName);
    }

    [Fact]
    public async Task Missing_file_or_name_bad_page_size_and_unknown_ids_are_refused()
    {
        var client = await ClientAsync("DocRefusals");

        // The form has fields but no file part at all.
        var noFile = await client.PostAsync("api/documents/upload",
            new MultipartFormDataContent { { new StringContent("No file"), "name" }, { new StringContent("General"), "category" } });
        Assert.Equal("A file is required.", await ErrorAsync(noFile, HttpStatusCode.BadRequest));

        // The name field is required even though the file part carries its own file name.
        var noName = await client.PostAsync("api/documents/upload", Form([1, 2, 3], "a.txt", "text/plain", ("category", "General")));
        Assert.Equal("Document name is required", await ErrorAsync(noName, HttpStatusCode.BadRequest));

        // A page size of 500 is refused; only the status is checked, not a message.
        var tooLarge = await client.GetAsync("api/documents?page=1&pageSize=500");
        Assert.Equal(HttpStatusCode.BadRequest, tooLarge.StatusCode);

        var unknown = await client.GetAsync($"api/documents/{Guid.NewGuid()}/download");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Deleted_document_can_no_longer_be_downloaded()
    {
        var client = await ClientAsync("DocDelete");
        var upload = await client.PostAsync("api/documents/upload", Form([9, 8, 7], "id.png", "image/png",
            ("name", "ID card"), ("category", "Identity")));
        var document = (await upload.Content.ReadFromJsonAsync<DocumentDto>())!;

        // Delete answers with a JSON true, and afterwards both the download and the unfiltered
        // list act as if the document were gone.
        Assert.True(await (await client.DeleteAsync($"api/documents/{document.Id}")).Content.ReadFromJsonAsync<bool>());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/documents/{document.Id}/download")).StatusCode);
        Assert.Empty((await client.GetFromJsonAsync<PagedResult<DocumentListDto>>("api/documents"))!.Items);
    }

    [Fact]
    public async Task File_is_stored_in_its_folder_and_answered_with_its_url()
    {
        var client = await ClientAsync("Files");
        var bytes = new byte[] { 137, 80, 78, 71, 1, 2, 3 };

        // The original name keeps its upper-case extension while the stored name is lower-cased,
        // as the asserts below check.
        var response = await client.PostAsync("api/files/upload", Form(bytes, "logo.PNG", "image/png", ("folder", "company-assets")));
        response.EnsureSuccessStatusCode();
        var stored = (await response.Content.ReadFromJsonAsync<UploadedFileDto>())!;
        Assert.StartsWith("company-assets/", stored.StoredName);
        Assert.EndsWith(".png", stored.StoredName);
        Assert.Equal(("logo.PNG", "image/png", 7L), (stored.OriginalFileName, stored.ContentType, stored.FileSize));
        // The returned URL is read straight from disk to prove the stored bytes match what was
        // sent.
        Assert.Equal(bytes, await File.ReadAllBytesAsync(stored.Url));

        // A profile picture is filed under its own folder without the form naming one.
        var picture = await client.PostAsync("api/files/profile-picture", Form(bytes, "me.png", "image/png"));
        Assert.StartsWith("profile-pictures/", (await picture.Content.ReadFromJsonAsync<UploadedFileDto>())!.StoredName);
    }

    [Fact]
    public async Task Escaping_folders_non_images_and_empty_files_are_refused()
    {
        var client = await ClientAsync("FileRefusals");

        // A folder with a parent-directory step is refused with 400.
        var escape = await client.PostAsync("api/files/upload", Form([1], "x.txt", "text/plain", ("folder", "../outside")));
        Assert.Equal(HttpStatusCode.BadRequest, escape.StatusCode);

        var notImage = await client.PostAsync("api/files/profile-picture", Form([1], "me.txt", "text/plain"));
        Assert.Equal("A profile picture must be an image.", await ErrorAsync(notImage, HttpStatusCode.BadRequest));

        // A zero-length file gets the same message as a missing one.
        var empty = await client.PostAsync("api/files/upload", Form([], "empty.txt", "text/plain"));
        Assert.Equal("A file is required.", await ErrorAsync(empty, HttpStatusCode.BadRequest));
    }

    private async Task<HttpClient> ClientAsync(string tenant) =>
        await _api.TenantClientAsync(await _api.CreateTenantAsync(tenant, AdminEmail, AdminPassword), AdminEmail, AdminPassword);

    private static MultipartFormDataContent Form(byte[] bytes, string fileName, string contentType, params (string Name, string Value)[] fields)
    {
        var file = new ByteArrayContent(bytes);
        file.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        // The file part is always named file, whatever fields follow.
        var form = new MultipartFormDataContent { { file, "file", fileName } };
        foreach (var (name, value) in fields)
            form.Add(new StringContent(value), name);
        return form;
    }

    private static async Task<string> ErrorAsync(HttpResponseMessage response, HttpStatusCode status)
    {
        Assert.Equal(status, response.StatusCode);
        return (await response.Content.ReadFromJsonAsync<ErrorResponse>())!.Message;
    }
}
