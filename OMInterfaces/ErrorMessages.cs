/*
 * User-facing error texts shared across the program. Each one is meant to be combined with a short
 * code through GetMessage, so that the shown text and its code stay in one consistent format.
 */
namespace OMInterfaces;

public static class ErrorMessages
{
	public const string JobsMissing = "Nothing to print";
	public const string DataError = "Data error";
	public const string FolderRename = "Failed to rename folder";
	public const string FileWrite = "Failed to write file";
	public const string FileCopy = "Failed to copy file";
	public const string FilesCopy = "Failed to copy files";
	public const string FileMissing = "Missing file";
	public const string FolderMissing = "Folder is missing";
	public const string FilePathLong = "Path is too long";
	public const string FileNotAuth = "Path is not authorised";
	public const string FolderCreation = "Folder creation error";
	public const string FileInvalid = "Invalid file name";
	public const string FileIoWrite = "Cannot write file";
	public const string ResponseInvalid = "Invalid response";
	public const string CommandInvalid = "Invalid command";
	public const string ImageInvalid = "Image is invalid";
	public const string ImageProcess = "Image cannot be opened";
	public const string ImagesMissing = "No images";
	public const string JobPrintError = "Not printed, check settings";
	public const string JobCompileError = "Error encountered while compiling order";

	/// <summary>
	/// Appends the code in parentheses. For example, GetMessage(FileMissing, "7") gives "Missing
	/// file (7)". A null code leaves the parentheses empty.
	/// </summary>
	public static string GetMessage(string error, string code) => error + " (" + code + ")";
}
