/*
 * Holds one string constant: the web address of a changelog page.
 */
namespace SELDARIX
{
    public static class AboutBoxConstants
    {
        public const string ChangelogWebPageLink = "https://vendor.example/products/software/workstation/?page=changelog";
    }
}
