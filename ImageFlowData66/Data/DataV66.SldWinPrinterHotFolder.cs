/*
 * Creates output devices in the database and reads hot-folder input settings, each call using its
 * own ImageFlowContext. Adding an SLD minilab holds lockerSlim for the whole call and saves the
 * output in one transaction. Adding a WinPrinter inserts or updates an Output and its WinPrinter
 * row in one transaction. Both add methods return null on any exception. Reading hot-folder
 * settings converts the stored enums by integer value and fills in defaults.
 */
using IfCommonData;
using IfCommonData.Enums;
using IfCommonData.InputOutputSettings;
using IfCommonData.Minilabs;
using IfCommonData.Sld;
using IfCommonData.WinPrinter;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using ServiceReferences;

namespace ImageFlowData66.Data
{
	public partial class DataV66 : IImageflowData
	{
		public async Task<MinilabOutput?> AddSldMinilabAsync(SldData sldSettings, string name)
		{
			// The lock is taken before the context exists, and the finally block releases it on
			// every path, including failures while opening the context.
			await lockerSlim.WaitAsync();
			try
			{
				await using ImageFlowContext db = new();
				await using IDbContextTransaction? transaction = await db.Database.BeginTransactionAsync();
				try
				{
					MinilabModel? model = await db.MinilabModels.SingleOrDefaultAsync(p => p.Id == DataV66.ModelSldId);
					// This throw lands in the inner catch, which rolls back and returns null, so a
					// missing SLD model gives a null result.
					if (model == null) throw new InvalidOperationException();

					// The output takes sldSettings.OutputId as its id and the IP address as its PC name.
					Output output = SettingsToSldOutput(model.Id, sldSettings, name);
					db.Outputs.Add(output);

					await db.SaveChangesAsync();
					await transaction!.CommitAsync();

					return GetMinilabOutput(output);
				}
				catch (Exception)
				{
					await transaction!.RollbackAsync();
					return null;
				}
			}
			catch (Exception)
			{
				// Catches failures outside the transaction, such as creating the context or
				// beginning the transaction.
				return null;
			}
			finally
			{
				lockerSlim.Release();
			}
		}

		/// <summary>
		/// Reuses an output whose Id equals id and overwrites its fields; otherwise it creates a
		/// new output with that id.
		/// </summary>
		public async Task<Guid?> AddWinPrinterAsync(Guid id, WinPrinterSetting winPrinterSetting)
		{
			using ImageFlowContext db = new();
			await using IDbContextTransaction transaction = await db.Database.BeginTransactionAsync();

			try
			{
				Output? output = await db.Outputs.FirstOrDefaultAsync(p => p.Id == id);
				if(output == null)
				{
					output = new Output();
					output.Id = id;
					db.Outputs.Add(output);
				}

				output.MinilabModelId = DataV66.ModelWinprinterId;
				output.Name = winPrinterSetting.MinilabName;
				output.Folder = string.Empty;
				output.PcName = winPrinterSetting.MinilabName;
				// A printer with a fresh Guid is added on every call, including when the output
				// already existed.
				output.Printers.Add(new()
				{
					Id = Guid.NewGuid(),
					OutputId = output.Id,
					PrinterName = winPrinterSetting.MinilabName,
					PrinterModel = "WinPrinter"
				});

				var win = await db.WinPrinters.FirstOrDefaultAsync(p => p.OutputId == output.Id);
				if(win == null)
				{
					win = new WinPrinter();
					win.OutputId = output.Id;
					win.PrinterName = winPrinterSetting.PrinterName;
					await db.WinPrinters.AddAsync(win);
				}
				win.PrinterName = winPrinterSetting.PrinterName;
				win.OrderPrintType = winPrinterSetting.OrderPrintType;
				win.PrintMode = winPrinterSetting.PrintMode;

				await db.SaveChangesAsync();
				await transaction.CommitAsync();

				return output.Id;
			}
			catch (Exception)
			{
				await transaction.RollbackAsync();
				// For Guid? the default is null.
				return default;
			}
		}

		public async Task<HotFolderSettings> GetHotFolderSettings(Guid id)
		{
			using ImageFlowContext db = new();
			HotFolder? hotFolder = await db.HotFolders.Include(p => p.Input)
				.SingleOrDefaultAsync(p => p.InputId == id);

			// A missing hot folder throws instead of returning null.
			if (hotFolder == null) throw new NullReferenceException("Cannot get hotfolder settings");

			HotFolderSettings hotFolderSettings = new();

			hotFolderSettings.InputId = hotFolder.Input.Id;
			hotFolderSettings.Name = hotFolder.Input.Name;
			hotFolderSettings.Folder = hotFolder.Input.Folder;
			// Converts through int, so the stored and enum values must match numerically; a null
			// value becomes 0.
			hotFolderSettings.SortMode = (HotfolderSortMode)(int)hotFolder.SortMode.GetValueOrDefault();
			hotFolderSettings.SortOrder = (HotfolderSortOrder)(int)hotFolder.SortOrder.GetValueOrDefault();

			if (hotFolder.Input.ArchiveMode == null) hotFolderSettings.ArchiveMode = IfCommonData.Enums.DeleteMode.None;
			else hotFolderSettings.ArchiveMode = (DeleteMode)(int)hotFolder.Input.ArchiveMode.Value;

			// A stored Directory mode is reported as None, so callers never receive Directory.
			if (hotFolderSettings.ArchiveMode == DeleteMode.Directory) hotFolderSettings.ArchiveMode = DeleteMode.None;

			hotFolderSettings.WaitTime = hotFolder.WaitTime ?? 5;

			return hotFolderSettings;
		}
	}
}
