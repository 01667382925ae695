namespace OMInterfaces
{
    /// <summary>
    /// Given an image for a print and a set of wallet parameters, create a (small) Wallet
    /// image that contains the original print image and a number of wallet copies of it.
    ///
    /// e.g. if the print is 10x8 and the wallet size is 6x4 then two copies of the
    /// original will be shown in the wallet.
    ///
    /// The wallet image will have width and height that matches the final printed paper size.
    /// </summary>
    public interface IWallet
    {
        /// <summary>
        /// The out page dimensions give the paper size the wallet image is built to match.
        /// </summary>
        string SaveWalletFile(string printFile, string destFile, WalletParams walletParams,
            out double pageWidIn, out double pageHtIn);

        /// <summary>
        /// Same outputs as SaveWalletFile, with an added getMeta flag.
        /// </summary>
        string GetWalletFile(string printFile, string destFile, WalletParams walletParams,
            bool getMeta, out double pageWidIn, out double pageHtIn);
    }
}
