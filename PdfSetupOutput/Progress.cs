/*
 * Declares the Progress delegate, a handler signature that carries ProgressEventArgs.
 */
namespace PdfSetupOutput;

public delegate void Progress(object sender, ProgressEventArgs eventArgs);
