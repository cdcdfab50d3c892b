/*
 * Wraps a license key, quantity and product name as a System.ComponentModel.License, overriding
 * its abstract LicenseKey and Dispose; the values are fixed at construction and Dispose releases
 * nothing.
 */
using System.ComponentModel;

internal class ProductLicense
    : License
{
    private readonly string _licenseKey;
    private readonly int _quantity;
    private readonly string _productName;

    public ProductLicense(string licenseKey, int quantity, string productName)
    {
        _licenseKey = licenseKey;
        this._quantity = quantity;
        this._productName = productName;
    }

    public override string LicenseKey => _licenseKey;

    public string ProductName => _productName;

    public int Quantity => _quantity;

    public override void Dispose()
    {
    }
}
