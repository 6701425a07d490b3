/*
 * Has no members, so Newtonsoft.Json reads a location object and drops every key in it.
 */
using System;
using Newtonsoft.Json;

namespace GarvaNex.Luna5Recognition.Dtos;

[Serializable]
public class Location
{
}
