/*
 * Keeps the left and right product selection, remembering the product each side held before its
 * last assignment, plus filter groups and three change events. Callers set products through the
 * properties or SetProduct and then raise the matching Notify method themselves; nothing fires on
 * assignment. Raising FiltersChanged first rebuilds AppliedFilters from FilterGroups, because the
 * constructor subscribes that handler before any other.
 */
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Fitting.LaunchPad.Models;

public class InstrumentsContext
{
    private Product? _LeftProduct;
    private Product? _PreviousLeftProduct;

    private Product? _RightProduct;
    private Product? _PreviousRightProduct;

    public Product? LeftProduct
    {
        get => _LeftProduct;
        set
        {
            // Every assignment, even of the same product, shifts the old value into the previous
            // slot, so ProductsHaveChanged compares only against the last assignment.
            _PreviousLeftProduct = _LeftProduct;
            _LeftProduct = value;
        }
    }

    public Product? RightProduct
    {
        get => _RightProduct;
        set
        {
            _PreviousRightProduct = _RightProduct;
            _RightProduct = value;
        }
    }

    public event Func<ValueTask>? ProductSelectionChanged;
    public event Func<ValueTask>? FiltersChanged;
    public event Func<ValueTask>? ReceiverSelectionChanged;

    public List<FilterGroup> FilterGroups { get; private set; }
    public IEnumerable<ProductFilter> AppliedFilters { get; private set; }

    public bool HasSelectedProducts => LeftProduct != null || RightProduct != null;

    public InstrumentsContext()
    {
        FiltersChanged += OnFilterChanged;
        AppliedFilters = Enumerable.Empty<ProductFilter>();
        FilterGroups = new List<FilterGroup>();
    }

    public bool ProductsHaveChanged()
    {
        // SameProducts gives false when the previous value is null, so a side that was null
        // before, including two nulls at start, counts as changed.
        return !SameProducts(_PreviousLeftProduct, _LeftProduct) ||
               !SameProducts(_PreviousRightProduct, _RightProduct);
    }

    public bool SameProductsSelected()
    {
        // True when either side is empty, so one selected ear never counts as a mismatch.
        return _LeftProduct is null || _RightProduct is null || SameProducts(_LeftProduct, _RightProduct);
    }

    public bool SameProductsAndReceiversSelected()
    {
        return SameProductsSelected() && SameReceivers();
    }

    public bool SameReceivers()
    {
        // Requires both products; receivers compare with Equals, and a null left receiver gives
        // false.
        return _LeftProduct is not null && _RightProduct is not null &&
               _LeftProduct?.CurrentReceiver?.Equals(_RightProduct?.CurrentReceiver) == true;
    }

    private bool SameProducts(Product? previous, Product? current)
    {
        return previous?.Equals(current) ?? false;
    }

    private ValueTask OnFilterChanged()
    {
        // Deferred query: it is evaluated on each enumeration, so later IsApplied changes show up
        // without a new notification.
        AppliedFilters = FilterGroups
            .SelectMany(g => g.Filters)
            .Where(f => f.IsApplied);

        return ValueTask.CompletedTask;
    }

    public void SetProduct(EarSide side, Product? product)
    {
        switch (side)
        {
            case EarSide.Left:
                LeftProduct = product;
                break;
            case EarSide.Right:
                RightProduct = product;
                break;
            case EarSide.Both:
                LeftProduct = product;
                RightProduct = product;
                break;
            default:
                return;
        }
    }

    public Product? GetProduct(EarSide side)
    {
        // EarSide.Both yields null here.
        return side switch
        {
            EarSide.Left => LeftProduct,
            EarSide.Right => RightProduct,
            _ => null,
        };
    }

    public ValueTask NotifyFiltersChanged()
    {
        return FiltersChanged?.Invoke() ?? ValueTask.CompletedTask;
    }

    public ValueTask NotifyProductSelectionChanged()
    {
        return ProductSelectionChanged?.Invoke() ?? ValueTask.CompletedTask;
    }
    
    public ValueTask NotifyReceiverSelectionChanged()
    {
        return ReceiverSelectionChanged?.Invoke() ?? ValueTask.CompletedTask;
    }
}
