using System.Collections.Generic;

namespace CyveZo.Algorithm.Dooku3
{
    public static class DfsInitProp
    {
        /// <summary>
        /// Each mode lists the channels it enables and which channel numbers act as front, rear,
        /// Mie and auto-level; a role number should point at an enabled channel.
        /// </summary>
        public static readonly Dictionary<DfsType, InitSetup> InitSetups = new Dictionary<DfsType, InitSetup>
        {
            { DfsType.None, new InitSetup { } },
            { DfsType.DfsF, new InitSetup(){
                IsDfsInit = true,
                Channel1 = true,
                FrontChannel = 1} },
            { DfsType.DfsFR, new InitSetup(){
                IsDfsInit = true,
                Channel1 = true,
                Channel2 = true,
                FrontChannel = 1, 
                RearChannel = 2,
                AutoLevelChannel = 2} },
            { DfsType.DfsFM, new InitSetup(){
                IsDfsInit = true,
                Channel1 = true,
                Channel3 = true,
                FrontChannel = 1, 
                MieChannel = 3} },
            { DfsType.DfsFRM, new InitSetup {
                IsDfsInit = true,
                Channel1 = true,
                Channel2 = true,
                Channel3 = true,
                FrontChannel = 1,
                RearChannel = 2,
                MieChannel = 3,
                AutoLevelChannel = 2} },
           { DfsType.DfsTC,new InitSetup(){
               IsDfsInit = true,
               Telecoil = true,
               Channel3 = true,
               FrontChannel = 3
            } },
            { DfsType.DfsAOCCF, new InitSetup(){
                IsAoccInit = true,
                Aocc = true,
                MieChannel = 3} },
            { DfsType.DfsAOCCFRM, new InitSetup(){
                IsAoccInit = true,
                IsDfsInit = true,
                Channel1 = true,
                FrontChannel = 1,
                MieChannel = 3,
                Aocc = true } },
            { DfsType.DfsAOCReceiver, new InitSetup(){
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
