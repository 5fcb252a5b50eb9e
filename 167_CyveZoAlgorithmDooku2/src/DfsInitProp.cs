/*
 * Defines the DFS configuration kinds and a fixed table that gives most of them an InitSetup,
 * which says which inputs are on and which channel numbers act as front, rear, MIE and auto-level
 * channels. Standard, TrueOmni and TrueOmniBilMix have no entry, so the dictionary indexer throws
 * KeyNotFoundException for them and TryGetValue returns false.
 */
namespace CyveZo.Algorithm.Dooku2
{
  using System.Collections.Generic;

  public static class DfsInitProp
  {
    public enum DfsType
    {
      /// <summary>
      /// Maps to an InitSetup with no property set, so it carries only InitSetup's own defaults.
      /// </summary>
      TypeEmpty,
      TypeOmni,
      /// <summary>
      /// Wherever Channel2 is on, channel 2 is the rear channel; the omni-and-dual kinds also make
      /// it the auto-level channel, while TypeDualAndAocc leaves AutoLevelChannel unset.
      /// </summary>
      TypeOmniAndDual,
      TypeOmniAndTriple,
      TypeOmniAndDualAndTriple,
      /// <summary>
      /// The telecoil setup uses channel 3 as the front channel instead of 1.
      /// </summary>
      TypeTeleCoil,
      /// <summary>
      /// The only Aocc-only kind: IsDfsInit and FrontChannel stay unset, and only MieChannel 3 is
      /// given.
      /// </summary>
      TypeAocc,
      TypeOmniAndAocc,
      TypeDualAndAocc,
      // The calibration modes the AFGC initialization model reads
      Standard,
      TrueOmni,
      TrueOmniBilMix
    };

    public static readonly Dictionary<DfsType, InitSetup> InitSetups = new Dictionary<DfsType, InitSetup>() 
    {
      { 
        DfsType.TypeEmpty,
        new InitSetup() 
      },
      { 
        DfsType.TypeOmni, 
        new InitSetup() 
        {
          IsDfsInit = true,
          Channel1 = true,
          FrontChannel = 1          
        }
      },
      { 
        DfsType.TypeOmniAndDual, 
        new InitSetup() 
        {
          IsDfsInit = true,
          Channel1 = true,
          Channel2 = true,
          FrontChannel = 1,
          RearChannel = 2,
          AutoLevelChannel = 2                
        }
      },
      { 
        DfsType.TypeOmniAndTriple,
        new InitSetup() 
        {
          IsDfsInit = true,
          Channel1 = true,
          Channel3 = true,
          FrontChannel = 1,
          MieChannel = 3
        }
      },
      { 
        DfsType.TypeOmniAndDualAndTriple,
        new InitSetup() 
        {
          IsDfsInit = true,
          Channel1 = true,
          Channel2 = true,
          Channel3 = true,
          FrontChannel = 1,
          RearChannel = 2,
          MieChannel = 3,
          AutoLevelChannel = 2
        }
      },
      { 
        DfsType.TypeTeleCoil, 
        new InitSetup() 
        {
          IsDfsInit = true,
          Telecoil = true,
          Channel3 = true,
          FrontChannel = 3   
        }
      },
      { 
        DfsType.TypeAocc,
        new InitSetup() 
        {
          IsAoccInit = true,
          Aocc = true,
          MieChannel = 3
        }
      },
      { 
        DfsType.TypeOmniAndAocc,
        new InitSetup() 
        {
          IsAoccInit = true,
          IsDfsInit = true,
          Channel1 = true,
          
          FrontChannel = 1,
          MieChannel = 3,
          Aocc = true
        }
      },
      { 
        DfsType.TypeDualAndAocc, 
        new InitSetup() 
        {
          IsAoccInit = true,
          IsDfsInit = true,
          Channel1 = true,
          Channel2 = true,
          
          FrontChannel = 1,
          RearChannel = 2,
          MieChannel = 3,
          Aocc = true
        }
      }
    };
  }
}
