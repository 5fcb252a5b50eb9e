/*
 * Maps each DfsType to an InitSetup that states which inputs and channels start enabled, and which
 * channel numbers serve as front, rear, auto level or extra.
 */
namespace CyveZo.Algorithm.Dooku1 {
	using System.Collections.Generic;

	public static class DfsInitProp {
		/// <summary>
		/// Properties left out of an initializer keep InitSetup's own defaults. TypeEmpty uses them
		/// unchanged. TypeOmniAndDual, for example, enables channels 1 and 2, with front on 1 and
		/// both rear and auto level on 2.
		/// </summary>
		public static readonly Dictionary<DfsType, InitSetup> InitSetups = new Dictionary<DfsType, InitSetup>
		{
			{DfsType.TypeEmpty, new InitSetup()},
			{DfsType.TypeOmni, new InitSetup {IsDfsInit = true, Channel1 = true, FrontChannel = 1}},
			{DfsType.TypeOmniAndDual, new InitSetup { IsDfsInit = true, Channel1 = true, Channel2 = true, FrontChannel = 1, RearChannel = 2, AutoLevelChannel = 2 }},
			{DfsType.TypeOmniAndMaRIE, new InitSetup { IsDfsInit = true, Channel1 = true, Channel3 = true }},
			{DfsType.TypeDualAndMaRIE, new InitSetup { IsDfsInit = true, Channel1 = true, Channel2 = true, Channel3 = true }},
			{DfsType.TypeTeleCoil, new InitSetup { IsDfsInit = true, Telecoil = true, Channel2 = true, FrontChannel = 2 }},
			{DfsType.TypeAocc, new InitSetup { IsAoccInit = true, Aocc = true, ExtraChannel = 3 }},
			{DfsType.TypeOmniAndAocc, new InitSetup { IsAoccInit = true, IsDfsInit = true, Channel1 = true, FrontChannel = 1, ExtraChannel = 3, Aocc = true }},
			{DfsType.TypeDualAndAocc, new InitSetup { IsAoccInit = true, IsDfsInit = true, Channel1 = true, Channel2 = true, FrontChannel = 1, RearChannel = 2, ExtraChannel = 3, Aocc = true }},
		};

		/// <summary>
		/// All nine members have a matching entry in InitSetups. A new member needs an entry as
		/// well, or an indexer lookup for it throws KeyNotFoundException.
		/// </summary>
		public enum DfsType {
			TypeEmpty,
			TypeOmni,
			TypeOmniAndDual,
			TypeOmniAndMaRIE,
			TypeDualAndMaRIE,
			TypeTeleCoil,
			TypeAocc,
			TypeOmniAndAocc,
			TypeDualAndAocc,
		}
	}
}
