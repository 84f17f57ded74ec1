# Stand-in for Windows' Appx module, for machines that have none. Get-AppxPackage lists the
# packages whose full names stand one a line in the file that $env:APPX_PACKAGES names, in place
# of Windows' list of installed packages.

function Get-AppxPackage
{
    foreach ($fullName in Get-Content -LiteralPath $env:APPX_PACKAGES)
    {
        if ($fullName)
        {
            [PSCustomObject]@{ Name = $fullName.Split('_')[0]; PackageFullName = $fullName }
        }
    }
}
