/*
 * Provides a fixed table that gives, for each DfsType, which channels and features to enable and
 * which channel number fills each role. The entries are built once, when the class is first used,
 * and every caller shares them through the static field.
 */
using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku3
{
    public static class DfsInitProp
    {
        /// <summary>
        /// Only the nine listed types have entries, so looking up any other DfsType with the
        /// indexer throws KeyNotFoundException. TypeEmpty maps to an InitSetup with no properties
        /// set. In the other entries, each enabled channel flag matches a channel number given a
        /// role. For example, TypeOmniAndDual enables channels 1 and 2, with front 1 and rear and
        /// auto level 2, while TypeTeleCoil uses channel 3 as its front channel.
        /// </summary>
        public static readonly Dictionary<DfsType, InitSetup> InitSetups = new Dictionary<DfsType, InitSetup>
        {
            { DfsType.TypeEmpty, new InitSetup { } },
            { DfsType.TypeOmni, new InitSetup(){
                IsDfsInit = true,
                Channel1 = true,
                FrontChannel = 1} },
            { DfsType.TypeOmniAndDual, new InitSetup(){
                IsDfsInit = true,
                Channel1 = true,
                Channel2 = true,
                FrontChannel = 1, 
                RearChannel = 2,
                AutoLevelChannel = 2} },
            { DfsType.TypeOmniAndTriple, new InitSetup(){
                IsDfsInit = true,
                Channel1 = true,
                Channel3 = true,
                FrontChannel = 1, 
                MieChannel = 3} },
            { DfsType.TypeOmniAndDualAndTriple, new InitSetup {
                IsDfsInit = true,
                Channel1 = true,
                Channel2 = true,
                Channel3 = true,
                FrontChannel = 1,
                RearChannel = 2,
                MieChannel = 3,
                AutoLevelChannel = 2} },
           { DfsType.TypeTeleCoil,new InitSetup(){
               IsDfsInit = true,
               Telecoil = true,
               Channel3 = true,
               FrontChannel = 3
            } },
            { DfsType.TypeAocc, new InitSetup(){
                IsAoccInit = true,
                Aocc = true,
                MieChannel = 3} },
            { DfsType.TypeOmniAndAocc, new InitSetup(){
                IsAoccInit = true,
                IsDfsInit = true,
                Channel1 = true,
                FrontChannel = 1,
                MieChannel = 3,
                Aocc = true } },
            { DfsType.TypeDualAndAocc, new InitSetup(){
                IsAoccInit = true,
                IsDfsInit = true,
                Channel1 = true,
                Channel2 = true,
                FrontChannel = 1, 
                RearChannel = 2,
                MieChannel = 3,
                Aocc = true} },
        };
    }
}
