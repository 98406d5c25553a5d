// Stand-in for Valheim's EffectList: the plugin only names the type (plain stand-in; see README).
using System;

[Serializable]
public class EffectList
{
}
