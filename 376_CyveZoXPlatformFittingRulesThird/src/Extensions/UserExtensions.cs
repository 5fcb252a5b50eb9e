/*
 * Builds User objects by running the NAL_ gender, experience and language enums through the
 * supplied IMapper into the types User's constructors take. The four overloads differ only in how
 * age is given, and omitted arguments default to male, first-time aid and English.
 */
using System;
using AutoMapper;
using CyveZo.XPlatform.FittingRules.Interfaces;

namespace CyveZo.XPlatform.FittingRules.ThirdParty.Extensions
{
    using NALNL3;

    internal static class UserExtensions
    {
        /// <summary>
        /// isChild goes to User unmapped; only the three enum values pass through the mapper.
        /// </summary>
        internal static User CreateUser(this IMapper mapper, bool isChild = false, NAL_Gender gender = NAL_Gender.Male, NAL_Experience experience = NAL_Experience.FirstTimeAid, NAL_Language language = NAL_Language.English)
        {
            return new User(isChild, mapper.Map<Gender>(gender), mapper.Map<Experience>(experience), mapper.Map<Language>(language));
        }

        /// <summary>
        /// The age group itself is also mapped here, so this overload makes four mapper calls.
        /// </summary>
        internal static User CreateUser(this IMapper mapper, AdultChild ageGroup, NAL_Gender gender = NAL_Gender.Male, NAL_Experience experience = NAL_Experience.FirstTimeAid, NAL_Language language = NAL_Language.English)
        {
            return new User(mapper.Map<AgeGroup>(ageGroup), mapper.Map<Gender>(gender), mapper.Map<Experience>(experience), mapper.Map<Language>(language));
        }

        /// <summary>
        /// ageMonths defaults to 0, so CreateUser(mapper, 5) passes 5 years and 0 months.
        /// </summary>
        internal static User CreateUser(this IMapper mapper, int ageYears, int ageMonths = 0, NAL_Gender gender = NAL_Gender.Male, NAL_Experience experience = NAL_Experience.FirstTimeAid, NAL_Language language = NAL_Language.English)
        {
            return new User(ageYears, ageMonths, mapper.Map<Gender>(gender), mapper.Map<Experience>(experience), mapper.Map<Language>(language));
        }

        /// <summary>
        /// dateOfBirth is passed to User unchanged, with no age calculation here.
        /// </summary>
        internal static User CreateUser(this IMapper mapper, DateTime dateOfBirth, NAL_Gender gender = NAL_Gender.Male, NAL_Experience experience = NAL_Experience.FirstTimeAid, NAL_Language language = NAL_Language.English)
        {
            return new User(dateOfBirth, mapper.Map<Gender>(gender), mapper.Map<Experience>(experience), mapper.Map<Language>(language));
        }
    }
}
