/*
 * Builds, in code, the cell layout that shows one alarm record in a list. LoadDataTemplate returns
 * a new ViewCell holding a seven-row grid. Each row pairs a gray caption label with a black value
 * label whose text comes from data binding, so the cell shows whatever object is set as its
 * binding context. No state is kept between calls. The header row shows the alarm name and time.
 * Later rows show level, category and type, source, content, handling status with acknowledgement
 * time, and acknowledgement name and content.
 */
using IOTPlatform.Models;
using IOTPlatform.Services;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Message
{
    /// <summary>
    /// 报警明细页面
    /// </summary>
    public partial class AlarmsSummaryPage : ContentPage
    {
        /// <summary>
        /// Each call creates new controls, so every cell gets its own grid and labels rather than
        /// sharing instances. Row heights are star-sized: the header row takes 1.2 parts and the
        /// six others 1 part each. Out of 7.2 parts, the header therefore gets one sixth of the
        /// cell height and each other row about 14 percent. The first column is fixed at 80 units
        /// for captions, and the other two columns split the remaining width equally. Padding
        /// depends on the platform: iOS gets no right inset, Android gets 8 units on the right, and
        /// any other platform gets no padding.
        /// </summary>
        object LoadDataTemplate()
        {
            // Three of the value labels join several spans. Category and type are separated by a
            // full-width comma. Status is followed by the acknowledgement time in gray inside
            // full-width parentheses. Acknowledger name and content are separated by a comma. The
            // separators are fixed text, so they still appear when a bound value is empty. For
            // example, a record with an empty AckTime shows its status followed by empty
            // parentheses.
            return new ViewCell
            {
                View = new Grid
                {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    RowDefinitions = {
                             new RowDefinition(){ Height=new GridLength(1.2, GridUnitType.Star) },
                             new RowDefinition(){ Height=new GridLength(1, GridUnitType.Star) },
                             new RowDefinition(){ Height=new GridLength(1, GridUnitType.Star) },
                             new RowDefinition(){ Height=new GridLength(1, GridUnitType.Star) },
                             new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) },
                             new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) },
                             new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) }
                        },
                    ColumnDefinitions ={
                            new ColumnDefinition(){ Width=new GridLength(80, GridUnitType.Absolute)},
                            new ColumnDefinition(){ Width=new GridLength(1, GridUnitType.Star)},
                            new ColumnDefinition(){ Width=new GridLength(1, GridUnitType.Star)}
                        },
                    Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(10, 3, 0, 3)
                        : Device.RuntimePlatform == Device.Android ? new Thickness(10, 3, 8, 3)
                        : new Thickness(0),
                    Children = {
                            new Label().Grid(0,0,2).Bind(Label.TextProperty, "Name").TextColor(Color.Black).VerticalTextAlignment(TextAlignment.Center).Font(size: 14).Start(),
                            new Label().Grid(0,2).Bind(Label.TextProperty, "AlarmTime").Font(size: 14).VerticalTextAlignment(TextAlignment.Center).End(),

                            new Label().Grid(1,0).Text("报警级别").TextColor(Color.Gray).VerticalTextAlignment(TextAlignment.Center).Font(size: 14).Start(),
                            new Label().Grid(1,1,2).TextColor(Color.Black).Bind(Label.TextProperty, "LevelStr").Font(size: 14).VerticalTextAlignment(TextAlignment.Center).Start(),
                            new Label().Grid(2,0).Text("报警类型").TextColor(Color.Gray).VerticalTextAlignment(TextAlignment.Center).Font(size: 14).Start(),
                            new Label().Grid(2,1,2).MaxLines(1).TextColor(Color.Black).VerticalTextAlignment(TextAlignment.Center).FormattedText(new FormattedString {
                                Spans ={
                                    new Span(){}.Bind(Span.TextProperty,"CategoryStr"),
                                    new Span(){ Text="，"},
                                    new Span(){}.Bind(Span.TextProperty,"TypeStr"),
                                }
                            }).Font(size: 14).Start(),

                            new Label().Grid(3,0).Text("报警源").TextColor(Color.Gray).VerticalTextAlignment(TextAlignment.Center).Font(size: 14).Start(),
                            new Label().Grid(3,1,2).Bind(Label.TextProperty, "Source").TextColor(Color.Black).Font(size: 14).VerticalTextAlignment(TextAlignment.Center).Start(),
                            new Label().Grid(4,0).Text("报警内容").TextColor(Color.Gray).Font(size: 14).VerticalTextAlignment(TextAlignment.Center).Start(),
                            new Label().Grid(4,1,2).Bind(Label.TextProperty, "Content").TextColor(Color.Black).Font(size: 14).VerticalTextAlignment(TextAlignment.Center).Start(),

                            new Label().Grid(5,0).Text("处理状态").TextColor(Color.Gray).Font(size: 14).VerticalTextAlignment(TextAlignment.Center).Start(),
                            new Label().Grid(5,1,2).TextColor(Color.Black).VerticalTextAlignment(TextAlignment.Center).FormattedText(new FormattedString {
                                Spans ={
                                    new Span(){}.Bind(Span.TextProperty,"StatusStr"),
                                    new Span(){ Text="（"},
                                    new Span(){}.Bind(Span.TextProperty,"AckTime").TextColor(Color.Gray),
                                    new Span(){ Text="）"},
                                }
                            }).Font(size: 14).Start(),
                            new Label().Grid(6,0).Text("确认信息").TextColor(Color.Gray).Font(size: 14).VerticalTextAlignment(TextAlignment.Center).Start(),
                            new Label().Grid(6,1,2).TextColor(Color.Black).MaxLines(1).VerticalTextAlignment(TextAlignment.Center).FormattedText(new FormattedString {
                                Spans ={
                                      new Span(){}.Bind(Span.TextProperty,"AckName"),
                                      new Span(){ Text="，"},
                                      new Span(){}.Bind(Span.TextProperty,"AckContent"),
                                }
                            }).Font(size: 14).Start(),
                    }
                }
            };
        }
    }
}
