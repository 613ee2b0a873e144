/*
 * Holds one store product's identifier and its localized title, description and price text.
 */
using UnityEngine;

public class EMIAPProduct {

	public string localizedDescription {get; set;}
	public string localizedTitle {get; set;}
	public string localizedPrice {get; set;}
	public string productIdentifier {get; set;}
}
