/*
 * Pairs a feature name with a check run on each product.
 */
using System;
using DRANOZA.Markets.Products;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace DRANOZA.Web.CommonComponents;

/// <summary>
/// Record equality compares Supported as a delegate, so separately created lambdas may differ.
/// </summary>
public record struct HeadlineFeature(string Name, Func<Product, bool> Supported);
