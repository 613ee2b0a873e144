/*
 * Bundles three settable name strings into one record, each null until assigned.
 */
using System;using System.Collections;using System.Collections.Generic;
public class EMIdentityTuple{public EMIdentityTuple(){}public string ephemeralName{get;set;}public string durableName{get;set;}public string authenticatorName{get;set;}}
