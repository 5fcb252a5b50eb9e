namespace DRANOZA.Web.Localization.Resources {
    public partial class FittingLanguage {
        
        public static string _10475 {
            get {
                return ResourceManager.GetString("10475", resourceCulture);
            }
        }
        
        public static string _10476 {
            get {
                return ResourceManager.GetString("10476", resourceCulture);
            }
        }
        
        public static string _10477 {
            get {
                return ResourceManager.GetString("10477", resourceCulture);
            }
        }
        
        public static string _10478 {
            get {
                return ResourceManager.GetString("10478", resourceCulture);
            }
        }
        
        public static string _10479 {
            get {
                return ResourceManager.GetString("10479", resourceCulture);
            }
        }
        
        public static string _10480 {
            get {
                return ResourceManager.GetString("10480", resourceCulture);
            }
        }
        
        public static string _10481 {
            get {
                return ResourceManager.GetString("10481", resourceCulture);
            }
        }
        
        public static string _10482 {
            get {
                return ResourceManager.GetString("10482", resourceCulture);
            }
        }
        
        public static string _10483 {
            get {
                return ResourceManager.GetString("10483", resourceCulture);
            }
        }
        
        public static string _10485 {
            get {
                return ResourceManager.GetString("10485", resourceCulture);
            }
        }
        
        public static string _10486 {
            get {
                return ResourceManager.GetString("10486", resourceCulture);
            }
        }
        
        public static string _10487 {
            get {
                return ResourceManager.GetString("10487", resourceCulture);
            }
        }
        
        public static string _10488 {
            get {
                return ResourceManager.GetString("10488", resourceCulture);
            }
        }
        
        public static string _10489 {
            get {
                return ResourceManager.GetString("10489", resourceCulture);
            }
        }
        
        public static string _10490 {
            get {
                return ResourceManager.GetString("10490", resourceCulture);
            }
        }
        
        public static string _10491 {
            get {
                return ResourceManager.GetString("10491", resourceCulture);
            }
        }
        
        public static string _10492 {
            get {
                return ResourceManager.GetString("10492", resourceCulture);
            }
        }
        
        public static string _10493 {
            get {
                return ResourceManager.GetString("10493", resourceCulture);
            }
        }
        
        public static string _10494 {
            get {
                return ResourceManager.GetString("10494", resourceCulture);
            }
        }
        
        public static string _10495 {
            get {
                return ResourceManager.GetString("10495", resourceCulture);
            }
        }
        
        public static string _10496 {
            get {
                return ResourceManager.GetString("10496", resourceCulture);
            }
        }
        
        public static string _10497 {
            get {
                return ResourceManager.GetString("10497", resourceCulture);
            }
        }
        
        public static string _10498 {
            get {
                return ResourceManager.GetString("10498", resourceCulture);
            }
        }
        
        public static string _10499 {
            get {
                return ResourceManager.GetString("10499", resourceCulture);
            }
        }
        
        public static string _105 {
            get {
                return ResourceManager.GetString("105", resourceCulture);
            }
        }
        
        public static string _10500 {
            get {
                return ResourceManager.GetString("10500", resourceCulture);
            }
        }
        
        public static string _10501 {
            get {
                return ResourceManager.GetString("10501", resourceCulture);
            }
        }
        
        public static string _10502 {
            get {
                return ResourceManager.GetString("10502", resourceCulture);
            }
        }
        
        public static string _10503 {
            get {
                return ResourceManager.GetString("10503", resourceCulture);
            }
        }
        
        public static string _10504 {
            get {
                return ResourceManager.GetString("10504", resourceCulture);
            }
        }
        
        public static string _10505 {
            get {
                return ResourceManager.GetString("10505", resourceCulture);
            }
        }
        
        public static string _10511 {
            get {
                return ResourceManager.GetString("10511", resourceCulture);
            }
        }
        
        public static string _10512 {
            get {
                return ResourceManager.GetString("10512", resourceCulture);
            }
        }
        
        public static string _10513 {
            get {
                return ResourceManager.GetString("10513", resourceCulture);
            }
        }
        
        public static string _10514 {
            get {
                return ResourceManager.GetString("10514", resourceCulture);
            }
        }
        
        public static string _10515 {
            get {
                return ResourceManager.GetString("10515", resourceCulture);
            }
        }
        
        public static string _10516 {
            get {
                return ResourceManager.GetString("10516", resourceCulture);
            }
        }
        
        public static string _10517 {
            get {
                return ResourceManager.GetString("10517", resourceCulture);
            }
        }
        
        public static string _10520 {
            get {
                return ResourceManager.GetString("10520", resourceCulture);
            }
        }
        
        public static string _10521 {
            get {
                return ResourceManager.GetString("10521", resourceCulture);
            }
        }
        
        public static string _10522 {
            get {
                return ResourceManager.GetString("10522", resourceCulture);
            }
        }
        
        public static string _10523 {
            get {
                return ResourceManager.GetString("10523", resourceCulture);
            }
        }
        
        public static string _10524 {
            get {
                return ResourceManager.GetString("10524", resourceCulture);
            }
        }
        
        public static string _10525 {
            get {
                return ResourceManager.GetString("10525", resourceCulture);
            }
        }
        
        public static string _10526 {
            get {
                return ResourceManager.GetString("10526", resourceCulture);
            }
        }
        
        public static string _10527 {
            get {
                return ResourceManager.GetString("10527", resourceCulture);
            }
        }
        
        public static string _10528 {
            get {
                return ResourceManager.GetString("10528", resourceCulture);
            }
        }
        
        public static string _10529 {
            get {
                return ResourceManager.GetString("10529", resourceCulture);
            }
        }
        
        public static string _10530 {
            get {
                return ResourceManager.GetString("10530", resourceCulture);
            }
        }
        
        public static string _10531 {
            get {
                return ResourceManager.GetString("10531", resourceCulture);
            }
        }
        
        public static string _10532 {
            get {
                return ResourceManager.GetString("10532", resourceCulture);
            }
        }
        
        public static string _10533 {
            get {
                return ResourceManager.GetString("10533", resourceCulture);
            }
        }
        
        public static string _10534 {
            get {
                return ResourceManager.GetString("10534", resourceCulture);
            }
        }
        
        public static string _10535 {
            get {
                return ResourceManager.GetString("10535", resourceCulture);
            }
        }
        
        public static string _10536 {
            get {
                return ResourceManager.GetString("10536", resourceCulture);
            }
        }
        
        public static string _10537 {
            get {
                return ResourceManager.GetString("10537", resourceCulture);
            }
        }
        
        public static string _10538 {
            get {
                return ResourceManager.GetString("10538", resourceCulture);
            }
        }
        
        public static string _10539 {
            get {
                return ResourceManager.GetString("10539", resourceCulture);
            }
        }
        
        public static string _10540 {
            get {
                return ResourceManager.GetString("10540", resourceCulture);
            }
        }
        
        public static string _10541 {
            get {
                return ResourceManager.GetString("10541", resourceCulture);
            }
        }
        
        public static string _10542 {
            get {
                return ResourceManager.GetString("10542", resourceCulture);
            }
        }
        
        public static string _10545 {
            get {
                return ResourceManager.GetString("10545", resourceCulture);
            }
        }
        
        public static string _10546 {
            get {
                return ResourceManager.GetString("10546", resourceCulture);
            }
        }
        
        public static string _10547 {
            get {
                return ResourceManager.GetString("10547", resourceCulture);
            }
        }
        
        public static string _10548 {
            get {
                return ResourceManager.GetString("10548", resourceCulture);
            }
        }
        
        public static string _10549 {
            get {
                return ResourceManager.GetString("10549", resourceCulture);
            }
        }
        
        public static string _10550 {
            get {
                return ResourceManager.GetString("10550", resourceCulture);
            }
        }
        
        public static string _10551 {
            get {
                return ResourceManager.GetString("10551", resourceCulture);
            }
        }
        
        public static string _10552 {
            get {
                return ResourceManager.GetString("10552", resourceCulture);
            }
        }
        
        public static string _10553 {
            get {
                return ResourceManager.GetString("10553", resourceCulture);
            }
        }
        
        public static string _10554 {
            get {
                return ResourceManager.GetString("10554", resourceCulture);
            }
        }
        
        public static string _10555 {
            get {
                return ResourceManager.GetString("10555", resourceCulture);
            }
        }
        
        public static string _10556 {
            get {
                return ResourceManager.GetString("10556", resourceCulture);
            }
        }
        
        public static string _10557 {
            get {
                return ResourceManager.GetString("10557", resourceCulture);
            }
        }
        
        public static string _10558 {
            get {
                return ResourceManager.GetString("10558", resourceCulture);
            }
        }
        
        public static string _10559 {
            get {
                return ResourceManager.GetString("10559", resourceCulture);
            }
        }
        
        public static string _10560 {
            get {
                return ResourceManager.GetString("10560", resourceCulture);
            }
        }
        
        public static string _10561 {
            get {
                return ResourceManager.GetString("10561", resourceCulture);
            }
        }
        
        public static string _10562 {
            get {
                return ResourceManager.GetString("10562", resourceCulture);
            }
        }
        
        public static string _10563 {
            get {
                return ResourceManager.GetString("10563", resourceCulture);
            }
        }
        
        public static string _10564 {
            get {
                return ResourceManager.GetString("10564", resourceCulture);
            }
        }
        
        public static string _10565 {
            get {
                return ResourceManager.GetString("10565", resourceCulture);
            }
        }
        
        public static string _10566 {
            get {
                return ResourceManager.GetString("10566", resourceCulture);
            }
        }
        
        public static string _10567 {
            get {
                return ResourceManager.GetString("10567", resourceCulture);
            }
        }
        
        public static string _10568 {
            get {
                return ResourceManager.GetString("10568", resourceCulture);
            }
        }
        
        public static string _10572 {
            get {
                return ResourceManager.GetString("10572", resourceCulture);
            }
        }
        
        public static string _10573 {
            get {
                return ResourceManager.GetString("10573", resourceCulture);
            }
        }
        
        public static string _10574 {
            get {
                return ResourceManager.GetString("10574", resourceCulture);
            }
        }
        
        public static string _10576 {
            get {
                return ResourceManager.GetString("10576", resourceCulture);
            }
        }
        
        public static string _10577 {
            get {
                return ResourceManager.GetString("10577", resourceCulture);
            }
        }
        
        public static string _10578 {
            get {
                return ResourceManager.GetString("10578", resourceCulture);
            }
        }
        
        public static string _10579 {
            get {
                return ResourceManager.GetString("10579", resourceCulture);
            }
        }
        
        public static string _10581 {
            get {
                return ResourceManager.GetString("10581", resourceCulture);
            }
        }
        
        public static string _10582 {
            get {
                return ResourceManager.GetString("10582", resourceCulture);
            }
        }
        
        public static string _10583 {
            get {
                return ResourceManager.GetString("10583", resourceCulture);
            }
        }
        
        public static string _10585 {
            get {
                return ResourceManager.GetString("10585", resourceCulture);
            }
        }
        
        public static string _10586 {
            get {
                return ResourceManager.GetString("10586", resourceCulture);
            }
        }
        
        public static string _10587 {
            get {
                return ResourceManager.GetString("10587", resourceCulture);
            }
        }
        
        public static string _10588 {
            get {
                return ResourceManager.GetString("10588", resourceCulture);
            }
        }
        
        public static string _10589 {
            get {
                return ResourceManager.GetString("10589", resourceCulture);
            }
        }
        
        public static string _10590 {
            get {
                return ResourceManager.GetString("10590", resourceCulture);
            }
        }
        
        public static string _10591 {
            get {
                return ResourceManager.GetString("10591", resourceCulture);
            }
        }
        
        public static string _10592 {
            get {
                return ResourceManager.GetString("10592", resourceCulture);
            }
        }
        
        public static string _10593 {
            get {
                return ResourceManager.GetString("10593", resourceCulture);
            }
        }
        
        public static string _10594 {
            get {
                return ResourceManager.GetString("10594", resourceCulture);
            }
        }
        
        public static string _10595 {
            get {
                return ResourceManager.GetString("10595", resourceCulture);
            }
        }
        
        public static string _10596 {
            get {
                return ResourceManager.GetString("10596", resourceCulture);
            }
        }
        
        public static string _10597 {
            get {
                return ResourceManager.GetString("10597", resourceCulture);
            }
        }
        
        public static string _10598 {
            get {
                return ResourceManager.GetString("10598", resourceCulture);
            }
        }
        
        public static string _10599 {
            get {
                return ResourceManager.GetString("10599", resourceCulture);
            }
        }
        
        public static string _106 {
            get {
                return ResourceManager.GetString("106", resourceCulture);
            }
        }
        
        public static string _10600 {
            get {
                return ResourceManager.GetString("10600", resourceCulture);
            }
        }
        
        public static string _10601 {
            get {
                return ResourceManager.GetString("10601", resourceCulture);
            }
        }
        
        public static string _10602 {
            get {
                return ResourceManager.GetString("10602", resourceCulture);
            }
        }
        
        public static string _10603 {
            get {
                return ResourceManager.GetString("10603", resourceCulture);
            }
        }
        
        public static string _10604 {
            get {
                return ResourceManager.GetString("10604", resourceCulture);
            }
        }
        
        public static string _10605 {
            get {
                return ResourceManager.GetString("10605", resourceCulture);
            }
        }
        
        public static string _10606 {
            get {
                return ResourceManager.GetString("10606", resourceCulture);
            }
        }
        
        public static string _10607 {
            get {
                return ResourceManager.GetString("10607", resourceCulture);
            }
        }
        
        public static string _10608 {
            get {
                return ResourceManager.GetString("10608", resourceCulture);
            }
        }
        
        public static string _10610 {
            get {
                return ResourceManager.GetString("10610", resourceCulture);
            }
        }
        
        public static string _10611 {
            get {
                return ResourceManager.GetString("10611", resourceCulture);
            }
        }
        
        public static string _10612 {
            get {
                return ResourceManager.GetString("10612", resourceCulture);
            }
        }
        
        public static string _10613 {
            get {
                return ResourceManager.GetString("10613", resourceCulture);
            }
        }
        
        public static string _10614 {
            get {
                return ResourceManager.GetString("10614", resourceCulture);
            }
        }
        
        public static string _10615 {
            get {
                return ResourceManager.GetString("10615", resourceCulture);
            }
        }
        
        public static string _10616 {
            get {
                return ResourceManager.GetString("10616", resourceCulture);
            }
        }
        
        public static string _10618 {
            get {
                return ResourceManager.GetString("10618", resourceCulture);
            }
        }
        
        public static string _10619 {
            get {
                return ResourceManager.GetString("10619", resourceCulture);
            }
        }
        
        public static string _10620 {
            get {
                return ResourceManager.GetString("10620", resourceCulture);
            }
        }
        
        public static string _10621 {
            get {
                return ResourceManager.GetString("10621", resourceCulture);
            }
        }
        
        public static string _10622 {
            get {
                return ResourceManager.GetString("10622", resourceCulture);
            }
        }
        
        public static string _10623 {
            get {
                return ResourceManager.GetString("10623", resourceCulture);
            }
        }
        
        public static string _10624 {
            get {
                return ResourceManager.GetString("10624", resourceCulture);
            }
        }
        
        public static string _10625 {
            get {
                return ResourceManager.GetString("10625", resourceCulture);
            }
        }
        
        public static string _10626 {
            get {
                return ResourceManager.GetString("10626", resourceCulture);
            }
        }
        
        public static string _10627 {
            get {
                return ResourceManager.GetString("10627", resourceCulture);
            }
        }
        
        public static string _10628 {
            get {
                return ResourceManager.GetString("10628", resourceCulture);
            }
        }
        
        public static string _10630 {
            get {
                return ResourceManager.GetString("10630", resourceCulture);
            }
        }
        
        public static string _10631 {
            get {
                return ResourceManager.GetString("10631", resourceCulture);
            }
        }
        
        public static string _10632 {
            get {
                return ResourceManager.GetString("10632", resourceCulture);
            }
        }
        
        public static string _10633 {
            get {
                return ResourceManager.GetString("10633", resourceCulture);
            }
        }
        
        public static string _10634 {
            get {
                return ResourceManager.GetString("10634", resourceCulture);
            }
        }
        
        public static string _10635 {
            get {
                return ResourceManager.GetString("10635", resourceCulture);
            }
        }
        
        public static string _10636 {
            get {
                return ResourceManager.GetString("10636", resourceCulture);
            }
        }
        
        public static string _10637 {
            get {
                return ResourceManager.GetString("10637", resourceCulture);
            }
        }
        
        public static string _10638 {
            get {
                return ResourceManager.GetString("10638", resourceCulture);
            }
        }
        
        public static string _10639 {
            get {
                return ResourceManager.GetString("10639", resourceCulture);
            }
        }
        
        public static string _10640 {
            get {
                return ResourceManager.GetString("10640", resourceCulture);
            }
        }
        
        public static string _10641 {
            get {
                return ResourceManager.GetString("10641", resourceCulture);
            }
        }
        
        public static string _10642 {
            get {
                return ResourceManager.GetString("10642", resourceCulture);
            }
        }
        
        public static string _10643 {
            get {
                return ResourceManager.GetString("10643", resourceCulture);
            }
        }
        
        public static string _10644 {
            get {
                return ResourceManager.GetString("10644", resourceCulture);
            }
        }
        
        public static string _10645 {
            get {
                return ResourceManager.GetString("10645", resourceCulture);
            }
        }
        
        public static string _10646 {
            get {
                return ResourceManager.GetString("10646", resourceCulture);
            }
        }
        
        public static string _10647 {
            get {
                return ResourceManager.GetString("10647", resourceCulture);
            }
        }
        
        public static string _10649 {
            get {
                return ResourceManager.GetString("10649", resourceCulture);
            }
        }
        
        public static string _10650 {
            get {
                return ResourceManager.GetString("10650", resourceCulture);
            }
        }
        
        public static string _10651 {
            get {
                return ResourceManager.GetString("10651", resourceCulture);
            }
        }
        
        public static string _10652 {
            get {
                return ResourceManager.GetString("10652", resourceCulture);
            }
        }
        
        public static string _10653 {
            get {
                return ResourceManager.GetString("10653", resourceCulture);
            }
        }
        
        public static string _10655 {
            get {
                return ResourceManager.GetString("10655", resourceCulture);
            }
        }
        
        public static string _10656 {
            get {
                return ResourceManager.GetString("10656", resourceCulture);
            }
        }
        
        public static string _10657 {
            get {
                return ResourceManager.GetString("10657", resourceCulture);
            }
        }
        
        public static string _10658 {
            get {
                return ResourceManager.GetString("10658", resourceCulture);
            }
        }
        
        public static string _10659 {
            get {
                return ResourceManager.GetString("10659", resourceCulture);
            }
        }
        
        public static string _10661 {
            get {
                return ResourceManager.GetString("10661", resourceCulture);
            }
        }
        
        public static string _10662 {
            get {
                return ResourceManager.GetString("10662", resourceCulture);
            }
        }
        
        public static string _10663 {
            get {
                return ResourceManager.GetString("10663", resourceCulture);
            }
        }
        
        public static string _10664 {
            get {
                return ResourceManager.GetString("10664", resourceCulture);
            }
        }
        
        public static string _10665 {
            get {
                return ResourceManager.GetString("10665", resourceCulture);
            }
        }
        
        public static string _10666 {
            get {
                return ResourceManager.GetString("10666", resourceCulture);
            }
        }
        
        public static string _10667 {
            get {
                return ResourceManager.GetString("10667", resourceCulture);
            }
        }
        
        public static string _10668 {
            get {
                return ResourceManager.GetString("10668", resourceCulture);
            }
        }
        
        public static string _10669 {
            get {
                return ResourceManager.GetString("10669", resourceCulture);
            }
        }
        
        public static string _10670 {
            get {
                return ResourceManager.GetString("10670", resourceCulture);
            }
        }
        
        public static string _10672 {
            get {
                return ResourceManager.GetString("10672", resourceCulture);
            }
        }
        
        public static string _10673 {
            get {
                return ResourceManager.GetString("10673", resourceCulture);
            }
        }
        
        public static string _10674 {
            get {
                return ResourceManager.GetString("10674", resourceCulture);
            }
        }
        
        public static string _10675 {
            get {
                return ResourceManager.GetString("10675", resourceCulture);
            }
        }
        
        public static string _10676 {
            get {
                return ResourceManager.GetString("10676", resourceCulture);
            }
        }
        
        public static string _10677 {
            get {
                return ResourceManager.GetString("10677", resourceCulture);
            }
        }
        
        public static string _10678 {
            get {
                return ResourceManager.GetString("10678", resourceCulture);
            }
        }
        
        public static string _10679 {
            get {
                return ResourceManager.GetString("10679", resourceCulture);
            }
        }
        
        public static string _10682 {
            get {
                return ResourceManager.GetString("10682", resourceCulture);
            }
        }
        
        public static string _10683 {
            get {
                return ResourceManager.GetString("10683", resourceCulture);
            }
        }
        
        public static string _10684 {
            get {
                return ResourceManager.GetString("10684", resourceCulture);
            }
        }
        
        public static string _10685 {
            get {
                return ResourceManager.GetString("10685", resourceCulture);
            }
        }
        
        public static string _10686 {
            get {
                return ResourceManager.GetString("10686", resourceCulture);
            }
        }
        
        public static string _10687 {
            get {
                return ResourceManager.GetString("10687", resourceCulture);
            }
        }
        
        public static string _10688 {
            get {
                return ResourceManager.GetString("10688", resourceCulture);
            }
        }
        
        public static string _10689 {
            get {
                return ResourceManager.GetString("10689", resourceCulture);
            }
        }
        
        public static string _10690 {
            get {
                return ResourceManager.GetString("10690", resourceCulture);
            }
        }
        
        public static string _10691 {
            get {
                return ResourceManager.GetString("10691", resourceCulture);
            }
        }
        
        public static string _10692 {
            get {
                return ResourceManager.GetString("10692", resourceCulture);
            }
        }
        
        public static string _10693 {
            get {
                return ResourceManager.GetString("10693", resourceCulture);
            }
        }
        
        public static string _10694 {
            get {
                return ResourceManager.GetString("10694", resourceCulture);
            }
        }
        
        public static string _10695 {
            get {
                return ResourceManager.GetString("10695", resourceCulture);
            }
        }
        
        public static string _10696 {
            get {
                return ResourceManager.GetString("10696", resourceCulture);
            }
        }
        
        public static string _10697 {
            get {
                return ResourceManager.GetString("10697", resourceCulture);
            }
        }
        
        public static string _10698 {
            get {
                return ResourceManager.GetString("10698", resourceCulture);
            }
        }
        
        public static string _10699 {
            get {
                return ResourceManager.GetString("10699", resourceCulture);
            }
        }
        
        public static string _107 {
            get {
                return ResourceManager.GetString("107", resourceCulture);
            }
        }
        
        public static string _10700 {
            get {
                return ResourceManager.GetString("10700", resourceCulture);
            }
        }
        
        public static string _10701 {
            get {
                return ResourceManager.GetString("10701", resourceCulture);
            }
        }
        
        public static string _10702 {
            get {
                return ResourceManager.GetString("10702", resourceCulture);
            }
        }
        
        public static string _10703 {
            get {
                return ResourceManager.GetString("10703", resourceCulture);
            }
        }
        
        public static string _10704 {
            get {
                return ResourceManager.GetString("10704", resourceCulture);
            }
        }
        
        public static string _10705 {
            get {
                return ResourceManager.GetString("10705", resourceCulture);
            }
        }
        
        public static string _10706 {
            get {
                return ResourceManager.GetString("10706", resourceCulture);
            }
        }
        
        public static string _10708 {
            get {
                return ResourceManager.GetString("10708", resourceCulture);
            }
        }
        
        public static string _10709 {
            get {
                return ResourceManager.GetString("10709", resourceCulture);
            }
        }
        
        public static string _10710 {
            get {
                return ResourceManager.GetString("10710", resourceCulture);
            }
        }
        
        public static string _10712 {
            get {
                return ResourceManager.GetString("10712", resourceCulture);
            }
        }
        
        public static string _10713 {
            get {
                return ResourceManager.GetString("10713", resourceCulture);
            }
        }
        
        public static string _10714 {
            get {
                return ResourceManager.GetString("10714", resourceCulture);
            }
        }
        
        public static string _10715 {
            get {
                return ResourceManager.GetString("10715", resourceCulture);
            }
        }
        
        public static string _10716 {
            get {
                return ResourceManager.GetString("10716", resourceCulture);
            }
        }
        
        public static string _10717 {
            get {
                return ResourceManager.GetString("10717", resourceCulture);
            }
        }
        
        public static string _10718 {
            get {
                return ResourceManager.GetString("10718", resourceCulture);
            }
        }
        
        public static string _10720 {
            get {
                return ResourceManager.GetString("10720", resourceCulture);
            }
        }
        
        public static string _10721 {
            get {
                return ResourceManager.GetString("10721", resourceCulture);
            }
        }
        
        public static string _10722 {
            get {
                return ResourceManager.GetString("10722", resourceCulture);
            }
        }
        
        public static string _10723 {
            get {
                return ResourceManager.GetString("10723", resourceCulture);
            }
        }
        
        public static string _10724 {
            get {
                return ResourceManager.GetString("10724", resourceCulture);
            }
        }
        
        public static string _10725 {
            get {
                return ResourceManager.GetString("10725", resourceCulture);
            }
        }
        
        public static string _10726 {
            get {
                return ResourceManager.GetString("10726", resourceCulture);
            }
        }
        
        public static string _10727 {
            get {
                return ResourceManager.GetString("10727", resourceCulture);
            }
        }
        
        public static string _10728 {
            get {
                return ResourceManager.GetString("10728", resourceCulture);
            }
        }
        
        public static string _10729 {
            get {
                return ResourceManager.GetString("10729", resourceCulture);
            }
        }
        
        public static string _10730 {
            get {
                return ResourceManager.GetString("10730", resourceCulture);
            }
        }
        
        public static string _10731 {
            get {
                return ResourceManager.GetString("10731", resourceCulture);
            }
        }
        
        public static string _10732 {
            get {
                return ResourceManager.GetString("10732", resourceCulture);
            }
        }
        
        public static string _10733 {
            get {
                return ResourceManager.GetString("10733", resourceCulture);
            }
        }
        
        public static string _10734 {
            get {
                return ResourceManager.GetString("10734", resourceCulture);
            }
        }
        
        public static string _10735 {
            get {
                return ResourceManager.GetString("10735", resourceCulture);
            }
        }
        
        public static string _10736 {
            get {
                return ResourceManager.GetString("10736", resourceCulture);
            }
        }
        
        public static string _10737 {
            get {
                return ResourceManager.GetString("10737", resourceCulture);
            }
        }
        
        public static string _10738 {
            get {
                return ResourceManager.GetString("10738", resourceCulture);
            }
        }
        
        public static string _10739 {
            get {
                return ResourceManager.GetString("10739", resourceCulture);
            }
        }
        
        public static string _10740 {
            get {
                return ResourceManager.GetString("10740", resourceCulture);
            }
        }
        
        public static string _10741 {
            get {
                return ResourceManager.GetString("10741", resourceCulture);
            }
        }
        
        public static string _10742 {
            get {
                return ResourceManager.GetString("10742", resourceCulture);
            }
        }
        
        public static string _10743 {
            get {
                return ResourceManager.GetString("10743", resourceCulture);
            }
        }
        
        public static string _10744 {
            get {
                return ResourceManager.GetString("10744", resourceCulture);
            }
        }
        
        public static string _10745 {
            get {
                return ResourceManager.GetString("10745", resourceCulture);
            }
        }
        
        public static string _10746 {
            get {
                return ResourceManager.GetString("10746", resourceCulture);
            }
        }
        
        public static string _10747 {
            get {
                return ResourceManager.GetString("10747", resourceCulture);
            }
        }
        
        public static string _10748 {
            get {
                return ResourceManager.GetString("10748", resourceCulture);
            }
        }
        
        public static string _10749 {
            get {
                return ResourceManager.GetString("10749", resourceCulture);
            }
        }
        
        public static string _10750 {
            get {
                return ResourceManager.GetString("10750", resourceCulture);
            }
        }
        
        public static string _10751 {
            get {
                return ResourceManager.GetString("10751", resourceCulture);
            }
        }
        
        public static string _10752 {
            get {
                return ResourceManager.GetString("10752", resourceCulture);
            }
        }
        
        public static string _10753 {
            get {
                return ResourceManager.GetString("10753", resourceCulture);
            }
        }
        
        public static string _10754 {
            get {
                return ResourceManager.GetString("10754", resourceCulture);
            }
        }
        
        public static string _10755 {
            get {
                return ResourceManager.GetString("10755", resourceCulture);
            }
        }
        
        public static string _10756 {
            get {
                return ResourceManager.GetString("10756", resourceCulture);
            }
        }
        
        public static string _10757 {
            get {
                return ResourceManager.GetString("10757", resourceCulture);
            }
        }
        
        public static string _10758 {
            get {
                return ResourceManager.GetString("10758", resourceCulture);
            }
        }
        
        public static string _10759 {
            get {
                return ResourceManager.GetString("10759", resourceCulture);
            }
        }
        
        public static string _10760 {
            get {
                return ResourceManager.GetString("10760", resourceCulture);
            }
        }
        
        public static string _10761 {
            get {
                return ResourceManager.GetString("10761", resourceCulture);
            }
        }
        
        public static string _10762 {
            get {
                return ResourceManager.GetString("10762", resourceCulture);
            }
        }
        
        public static string _10763 {
            get {
                return ResourceManager.GetString("10763", resourceCulture);
            }
        }
        
        public static string _10764 {
            get {
                return ResourceManager.GetString("10764", resourceCulture);
            }
        }
        
        public static string _10765 {
            get {
                return ResourceManager.GetString("10765", resourceCulture);
            }
        }
        
        public static string _10766 {
            get {
                return ResourceManager.GetString("10766", resourceCulture);
            }
        }
        
        public static string _10767 {
            get {
                return ResourceManager.GetString("10767", resourceCulture);
            }
        }
        
        public static string _10768 {
            get {
                return ResourceManager.GetString("10768", resourceCulture);
            }
        }
        
        public static string _10769 {
            get {
                return ResourceManager.GetString("10769", resourceCulture);
            }
        }
        
        public static string _10770 {
            get {
                return ResourceManager.GetString("10770", resourceCulture);
            }
        }
        
        public static string _10771 {
            get {
                return ResourceManager.GetString("10771", resourceCulture);
            }
        }
        
        public static string _10772 {
            get {
                return ResourceManager.GetString("10772", resourceCulture);
            }
        }
        
        public static string _10773 {
            get {
                return ResourceManager.GetString("10773", resourceCulture);
            }
        }
        
        public static string _10774 {
            get {
                return ResourceManager.GetString("10774", resourceCulture);
            }
        }
        
        public static string _10775 {
            get {
                return ResourceManager.GetString("10775", resourceCulture);
            }
        }
        
        public static string _10776 {
            get {
                return ResourceManager.GetString("10776", resourceCulture);
            }
        }
        
        public static string _10777 {
            get {
                return ResourceManager.GetString("10777", resourceCulture);
            }
        }
        
        public static string _10778 {
            get {
                return ResourceManager.GetString("10778", resourceCulture);
            }
        }
        
        public static string _10779 {
            get {
                return ResourceManager.GetString("10779", resourceCulture);
            }
        }
        
        public static string _10780 {
            get {
                return ResourceManager.GetString("10780", resourceCulture);
            }
        }
        
        public static string _10781 {
            get {
                return ResourceManager.GetString("10781", resourceCulture);
            }
        }
        
        public static string _10782 {
            get {
                return ResourceManager.GetString("10782", resourceCulture);
            }
        }
        
        public static string _10783 {
            get {
                return ResourceManager.GetString("10783", resourceCulture);
            }
        }
        
        public static string _10786 {
            get {
                return ResourceManager.GetString("10786", resourceCulture);
            }
        }
        
        public static string _10787 {
            get {
                return ResourceManager.GetString("10787", resourceCulture);
            }
        }
        
        public static string _10789 {
            get {
                return ResourceManager.GetString("10789", resourceCulture);
            }
        }
        
        public static string _10790 {
            get {
                return ResourceManager.GetString("10790", resourceCulture);
            }
        }
        
        public static string _10791 {
            get {
                return ResourceManager.GetString("10791", resourceCulture);
            }
        }
        
        public static string _10792 {
            get {
                return ResourceManager.GetString("10792", resourceCulture);
            }
        }
        
        public static string _10793 {
            get {
                return ResourceManager.GetString("10793", resourceCulture);
            }
        }
        
        public static string _10794 {
            get {
                return ResourceManager.GetString("10794", resourceCulture);
            }
        }
        
        public static string _10795 {
            get {
                return ResourceManager.GetString("10795", resourceCulture);
            }
        }
        
        public static string _10796 {
            get {
                return ResourceManager.GetString("10796", resourceCulture);
            }
        }
        
        public static string _10797 {
            get {
                return ResourceManager.GetString("10797", resourceCulture);
            }
        }
        
        public static string _10798 {
            get {
                return ResourceManager.GetString("10798", resourceCulture);
            }
        }
        
        public static string _108 {
            get {
                return ResourceManager.GetString("108", resourceCulture);
            }
        }
        
        public static string _10801 {
            get {
                return ResourceManager.GetString("10801", resourceCulture);
            }
        }
        
        public static string _10802 {
            get {
                return ResourceManager.GetString("10802", resourceCulture);
            }
        }
    }
}
