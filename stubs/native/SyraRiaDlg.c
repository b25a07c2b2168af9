/* Stand-in for SyraRiaDlg.dll, another part of the product: BackToDT does nothing here and returns 0. */
int BackToDT(void)
{
    return 0;
}
