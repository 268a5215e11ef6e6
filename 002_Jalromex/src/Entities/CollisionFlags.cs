/*
 * Bit flags for collision categories, combinable with bitwise OR.
 */
using System;
using Jalromex.Animationery;
using Jalromex.World;

namespace Jalromex.Entities
{
	[Flags]
	public enum CollisionFlags
	{
		None = 0x00,
		player = 0x01,
		block = 0x02,
		gold = 0x04,
		rubble = 0x08,
		Dynamic = 0x10,
		Projectile = 0x20,
		Scenery = 0x40,
		Furniture = 0x80,
		Tile = 0x100,
		/// <summary>
		/// Entities combines Dynamic, Scenery and Furniture: 0x10|0x40|0x80 = 0xD0.
		/// </summary>
		Entities = Dynamic | Scenery | Furniture,
		COL_SOLID = Scenery | Furniture,
	}
}
